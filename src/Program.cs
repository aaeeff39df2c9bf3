/*
 * Starts the action game with the "GameParams" and "ActionGameParams" settings after registering
 * the running assembly with the reflection helper. With a debugger attached, exceptions are left
 * uncaught so the debugger stops on them. Otherwise any exception ends the game, the simulator is
 * reset, and an exception handler shows it for the first active controller's player.
 */
using Engine;
using Engine.Animation;
using Engine.Audio;
using Engine.Games;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Graphics;
using Engine.Graphics.API;
using Engine.Input;
using Engine.Input.API;
using Engine.Logic;
using Engine.Logic.Controllers;
using Engine.Physics;
using Engine.Physics.API;
using Microsoft.Xna.Framework;
using System;

namespace Monastery2
{
    /// <summary>
    /// The main class.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            CReflectionHelper.AddCurrentAssembly();
            if (System.Diagnostics.Debugger.IsAttached == true)
            {
                using (CActionGame game = new CActionGame("GameParams", "ActionGameParams"))
                {
                    game.Run();
                }
            }
            else
            {
                try
                {
                    using (CActionGame game = new CActionGame("GameParams", "ActionGameParams"))
                    {
                        game.Run();
                    }
                }
                catch (Exception exception)
                {
                    Simulator.Reset();

                    // When controller 0 is absent, PlayerIndex.One is used for the exception
                    // handler.
                    IController controller = ControllerManager.GetActiveController(0);
                    PlayerIndex playerIndex = controller != null ? controller.PlayerIndex : PlayerIndex.One;

                    using (CExceptionHandler exceptionHandler = new CExceptionHandler(exception, playerIndex, "fonts\\Debug"))
                    {
                        exceptionHandler.Run();
                    }
                }
            }
        }
    }
}
