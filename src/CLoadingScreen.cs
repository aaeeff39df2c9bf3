/*
 * Fills the loading screen from the level parameters passed at open: description, weapon icons
 * named by the PlayerWeapons property and a skull objective from TargetItems, and keeps the
 * BlackScreen layer open for as long as this screen is open.
 */
namespace Monastery2
{
    public class CLoadingScreen : Engine.Games.CLoadingScreen
    {
        public CLoadingScreen(Engine.Gui.CLayerParams param)
            : base(param)
        {
        }

        protected override void OnOpen(object param)
        {
            base.OnOpen(param);

            Engine.Games.Action.CLevelParams levelParams = param as Engine.Games.Action.CLevelParams;
            // A missing level params object gives an empty description, no weapon icons and an
            // empty objective.
            string description = levelParams != null ? levelParams.LevelDescription : "";
            this.ChangeLabelText("LevelDescription", description);

            string[] weapons = levelParams != null ? levelParams.GetCustomProperties().GetStringArrayProperty("PlayerWeapons") : null;

            // All three weapon windows are hidden first, then each listed name is shown, so names
            // must match window names and unlisted weapons stay hidden.
            this.HideWindow("ShotGun", true);
            this.HideWindow("SubMachineGun", true);
            this.HideWindow("MachineGun", true);

            int weaponIndex;
            for (weaponIndex = 0; weapons != null && weaponIndex < weapons.Length; weaponIndex++)
            {
                this.HideWindow(weapons[weaponIndex], false);
            }

            int targetItems = levelParams != null ? levelParams.GetCustomProperties().GetIntProperty("TargetItems") : 0;
            // With TargetItems 5 the objective reads "Find the 5 skulls".
            description = levelParams != null ? "Find the " + targetItems.ToString() + " skulls" : "";
            this.ChangeLabelText("ObjectiveDescription", description);

            Engine.Gui.API.LayerManager.OpenLayer("BlackScreen", null);
        }

        protected override void OnClose(bool closingAllLayers)
        {
            base.OnClose(closingAllLayers);
            Engine.Gui.API.LayerManager.CloseLayer("BlackScreen");
        }
    }
}
