/*
 * Picks spawn transforms for characters. A local character takes a randomly chosen named bone from
 * the arena scenery, and every other case gets the identity matrix. The comma-separated spawn
 * point names are split once at construction and reused for each spawn.
 */
using System;

using Microsoft.Xna.Framework;

using Engine;
using Engine.Audio;
using Engine.Graphics;
using Engine.Games;
using Engine.Games.API;
using Engine.Logic;
using Engine.Input;
using Engine.Input.API;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Network.API;

namespace Monastery2
{
  public class CGameCharacterManager : CCharacterManager
  {
    private string[] mLocalSpawnPoints;

    public CGameCharacterManager(CLevelParams param)
      : base(param)
    {
      mLocalSpawnPoints = CStringHelper.SplitCommaSeparated(param.LocalCharacterSpawnPoints, true);
    }

    protected override Matrix GetStartingPosition(CCharacterParams characterParams, int index, int numCharacters, CArena arena)
    {
      Matrix spawnTransform = Matrix.Identity;

      if (characterParams.Owner == CCharacterParams.EOwner.Local
          && mLocalSpawnPoints != null
          && mLocalSpawnPoints.Length > 0)
      {
        Matrix boneTransform = Matrix.Identity;
        int spawnIndex = CMath.GetRandomInt(mLocalSpawnPoints.Length);

        // If the named bone is not found, the identity matrix set above is returned.
        if (arena.GetSceneryModelBoneTransform(mLocalSpawnPoints[spawnIndex], ref boneTransform))
        {
          Vector3 spawnPosition = boneTransform.Translation;
          Vector3 spawnDirection = boneTransform.Forward;
          // Forward is flattened to the horizontal plane and renormalized so the character stands
          // upright even on a tilted bone; for example, (0, 0.6, -0.8) becomes (0, 0, -1).
          spawnDirection.Y = 0.0f;

          spawnTransform = Matrix.CreateWorld(spawnPosition, Vector3.Normalize(spawnDirection), Vector3.Up);
        }
      }

      return spawnTransform;
    }
  }
}
