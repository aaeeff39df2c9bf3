/*
 * Plays a voice sample by name through the engine's global sound player, with an optional pan
 * value.
 */
namespace Monastery2
{
    public class CVoicePlayer : Engine.Games.Action.IVoicePlayer
    {
        public CVoicePlayer()
        {
        }

        public void Play(string sampleName)
        {
            Engine.Audio.API.SoundPlayer.PlaySound(sampleName);
        }

        public void Play(string sampleName, float pan)
        {
            Engine.Audio.API.SoundPlayer.PlaySound(sampleName, pan);
        }
    }
}
