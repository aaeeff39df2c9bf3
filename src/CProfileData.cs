/*
 * Profile data for this game: an auto-reload flag, a count of unlocked levels, and one score per
 * level, saved and loaded through the base class's binary hooks. The format is AutoReloading,
 * UnlockedLevels, a level count, then that many scores, all 32-bit integers. LoadData reads them
 * back in the same order. A null score array is saved as a count of 0.
 */
using System.IO;

using Engine;
using Engine.Games.Action;
using Engine.Games.API;
using Engine.Gui.API;

namespace Monastery2
{
  public class CProfileData : CCommonProfileData
  {
    private int[] mLevelScores;
    /// <summary>
    /// A value of 1 means enabled; AutoReloadingEnabled treats any other value as disabled.
    /// </summary>
    public int AutoReloading { get; set; }
    public int UnlockedLevels { get; set; }

    public CProfileData(string userName)
      : base(userName)
    {
      mLevelScores = null;
      AutoReloading = 1;
      UnlockedLevels = 1;
    }

    public bool AutoReloadingEnabled
    {
      get { return AutoReloading == 1; }
    }

    public void InitLevelScores(int levelCount)
    {
      if (levelCount > 0)
      {
        // An array of the right length is kept with its scores; otherwise a new zeroed array
        // replaces it. A count of 0 or less leaves the array unchanged.
        if (mLevelScores == null
            || mLevelScores.Length != levelCount)
        {
          mLevelScores = new int[levelCount];
        }
      }
    }

    public void SetLevelScore(int levelIndex, int score)
    {
      if (mLevelScores != null)
      {
        // Out-of-range indexes, and calls made before any array exists, are ignored.
        if (levelIndex >= 0 && levelIndex < mLevelScores.Length)
        {
          mLevelScores[levelIndex] = score;
        }
      }
    }

    public void ClearLevelScores()
    {
      // Resets progress to one unlocked level and zeros every score, but keeps the array length.
      UnlockedLevels = 1;

      if (mLevelScores != null)
      {
        for (int i = 0; i < mLevelScores.Length; ++i)
        {
          mLevelScores[i] = 0;
        }
      }
    }

    protected override void SaveData(BinaryWriter writer)
    {
      if (writer != null)
      {
        writer.Write(AutoReloading);
        writer.Write(UnlockedLevels);

        if (mLevelScores != null)
        {
          int levelCount = mLevelScores.Length;
          writer.Write(levelCount);

          for (int i = 0; i < levelCount; ++i)
          {
            writer.Write(mLevelScores[i]);
          }
        }
        else
        {
          writer.Write(0);
        }
      }
    }

    protected override void LoadData(BinaryReader reader)
    {
      if (reader != null)
      {
        AutoReloading = reader.ReadInt32();
        UnlockedLevels = reader.ReadInt32();

        int levelCount = reader.ReadInt32();
        InitLevelScores(levelCount);

        // A saved count of 0 reads no scores and leaves any existing array as it was.
        if (mLevelScores != null)
        {
          for (int i = 0; i < levelCount; ++i)
          {
            mLevelScores[i] = reader.ReadInt32();
          }
        }
      }
    }

    public int GetTotalScore()
    {
      int totalScore = 0;

      // Sums all stored level scores; the result is 0 when no array exists.
      if (mLevelScores != null)
      {
        for (int i = 0; i < mLevelScores.Length; ++i)
        {
          totalScore += mLevelScores[i];
        }
      }

      return totalScore;
    }
  }
}
