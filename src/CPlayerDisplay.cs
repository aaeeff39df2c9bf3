/*
 * HUD layer for the local player. On open it finds its ammo, health, item and crosshair windows by
 * name. The update methods then rewrite those labels' existing text buffers in place. Each text is
 * written left-aligned from index 0, and the rest of the buffer is filled with spaces, so the
 * label length stays the same and older, longer text is erased. When a window was not found, its
 * update does nothing.
 */
using System.Text;

using Engine;
using Engine.Games.Action;
using Engine.Gui;
using Engine.Gui.API;
using Engine.Graphics;

namespace Monastery2
{
  public class CPlayerDisplay : CCharacterDisplayLayer
  {
    // Layer State: Data
    CLabel mAmmoDigits;
    CLabel mHealthDigits;
    CLabel mItemDigits;
    CWindow mCrosshair;

    ////////////////////////////////////////////////////////////////

    public CPlayerDisplay(CLayerParams param)
      : base(param)
    {
    }

    protected override void OnOpen(object param)
    {
      ////////////////////////////////
      base.OnOpen(param);
      ////////////////////////////////

      mAmmoDigits = GetWindow("Ammo") as CLabel;
      mHealthDigits = GetWindow("Health") as CLabel;
      mItemDigits = GetWindow("Items") as CLabel;
      mCrosshair = GetWindow("Crosshair");
    }

    protected override void OnClose(bool closingAllLayers)
    {
      ////////////////////////////////
      base.OnClose(closingAllLayers);
      ////////////////////////////////
    }

    public override void Update(TTime elapsed)
    {
      ////////////////////////////////
      base.Update(elapsed);
      ////////////////////////////////
    }

    public void UpdateAmmoDisplay(IWeapon weapon)
    {
      if (weapon != null && mAmmoDigits != null)
      {
        int index = 0;
        StringBuilder digits = mAmmoDigits.Text;

        // For example, 12 rounds in the clip and 36 remaining give "12/36" followed by spaces.
        CStringHelper.CopyNumberDigitsLeftAlign(weapon.CurrentClipAmmo, digits, ref index);
        // The separator is written only if the first number left room in the buffer.
        if (index < digits.Length)
        {
          digits[index++] = '/';
        }
        CStringHelper.CopyNumberDigitsLeftAlign(weapon.RemainingClipsAmmo, digits, ref index);

        CStringHelper.FillString(' ', digits, index);
      }
    }

    public void UpdateItemsDisplay(int current, int target)
    {
      if (mItemDigits != null)
      {
        int index = 0;
        StringBuilder digits = mItemDigits.Text;

        CStringHelper.CopyNumberDigitsLeftAlign(current, digits, ref index);
        if (index < digits.Length)
        {
          digits[index++] = '/';
        }
        CStringHelper.CopyNumberDigitsLeftAlign(target, digits, ref index);

        CStringHelper.FillString(' ', digits, index);
      }
    }

    public void UpdateDamageDisplay(int damage, int maxDamage)
    {
      // Any positive damage opens the blood layer, but only while this layer is open and not
      // fading out.
      if (IsOpen && !IsFadingOut && damage > 0)
      {
        LayerManager.OpenLayer("PlayerBlood");
      }

      // The maxDamage check keeps the division below from running with a zero divisor.
      if (mHealthDigits != null && maxDamage > 0)
      {
        // Integer division turns damage into a percentage, and the text shows what remains. Damage
        // 30 of 120 gives 25, shown as "75%"; damage above the maximum clamps to "0%".
        int percent = CMath.Clamp(damage * 100 / maxDamage, 0, 100);

        int index = 0;
        StringBuilder digits = mHealthDigits.Text;

        CStringHelper.CopyNumberDigitsLeftAlign(100 - percent, digits, ref index);
        if (index < digits.Length)
        {
          digits[index++] = '%';
        }

        CStringHelper.FillString(' ', digits, index);
      }
    }

    public void ShowCrosshair(bool show)
    {
      // Visibility is set only when it changes.
      if (mCrosshair != null
          && mCrosshair.Visible != show)
      {
        mCrosshair.Visible = show;
      }
    }
  }
}
