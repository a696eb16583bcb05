/*
 * Plays the game's sound effects and music through an XACT audio engine that loads three sound and
 * wave bank pairs at construction: interface, in-game and music. Game code calls the named
 * methods. Each one maps to one cue name in the matching bank through tryPlay, which swallows a
 * cue that fails to play. Music runs through a single cue, and SetMusicType writes the engine's
 * global MusicType variable. SetVolumes maps decibel settings onto the engine's Music, Default and
 * Voice categories. Update must be called regularly so the engine can advance playback.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace solitaire
{
    class AudioManager
    {
        AudioEngine audioEngine;

        SoundBank guiSounds, levelSounds, musicSounds;
        WaveBank guiWaves, levelWaves, musicWaves;

        Cue musicCue;

        /// <summary>
        /// Only blocks the in-game bank, so interface cues and music still play while this is true;
        /// it starts true.
        /// </summary>
        public bool muted = true;

        public const int minVolumeDb = -30;

        public AudioManager() {
            // Two-second look-ahead time handed to the engine constructor.
            TimeSpan timeSpan = new TimeSpan(0,0,0,2);
            audioEngine = new AudioEngine(@"Content\audio\solitaire.xgs", timeSpan, Guid.Empty);
            guiSounds = new SoundBank(audioEngine, @"Content\audio\GUI.xsb");
            guiWaves = new WaveBank(audioEngine, @"Content\audio\GUI.xwb");
            levelSounds = new SoundBank(audioEngine, @"Content\audio\game.xsb");
            levelWaves = new WaveBank(audioEngine, @"Content\audio\game.xwb");
            musicSounds = new SoundBank(audioEngine, @"Content\audio\music.xsb");
            musicWaves = new WaveBank(audioEngine, @"Content\audio\music.xwb");
            // The one music cue is fetched once here and reused by StartMusic and StopMusic.
            musicCue = musicSounds.GetCue("music");

            Update();
        }

        public void Update() {
            audioEngine.Update();
        }

        void tryPlay(SoundBank bank, string cueName) {
            tryPlay(bank, cueName, "");
        }

        /// <summary>
        /// If PlayCue throws InvalidOperationException, the fallback cue is tried through the
        /// two-argument overload. That overload passes an empty fallback, so at most one retry
        /// happens, and an empty fallbackName means no retry at all.
        /// </summary>
        void tryPlay(SoundBank bank, string cueName, string fallbackName) {
            if (bank != null && (!muted || bank != levelSounds)) {
                try {
                    bank.PlayCue(cueName);
                } catch (InvalidOperationException) {
                    if (fallbackName != "") tryPlay(bank, fallbackName);
                }
            }
        }

        public void GuiCursor() {
            tryPlay(guiSounds, "cursor");
        }

        public void GuiAccept() {
            tryPlay(guiSounds, "accept");
        }

        public void GuiCancel() {
            tryPlay(guiSounds, "cancel");
        }

        public void GuiDenied() {
            tryPlay(guiSounds, "denied");
        }

        public void LevelStartMove() {
            tryPlay(levelSounds, "start-move");
        }

        public void LevelContinueMove() {}

        public void LevelUndoMove() {
            tryPlay(levelSounds, "undo-move");
        }

        public void LevelEndMove() {
            tryPlay(levelSounds, "end-move");
        }

        public void LevelPegAppear() {
            tryPlay(levelSounds, "peg-appear");
        }

        public void LevelPegDisappear() {
            tryPlay(levelSounds, "peg-disappear");
        }

        public void LevelPegReady() {
            tryPlay(levelSounds, "peg-ready");
        }
        
        public void LevelFailure() {
            tryPlay(levelSounds, "failure");
        }

        public void LevelSuccessEffect() {
            tryPlay(levelSounds, "success-effect");
        }

        public void LevelSuccess(bool minimalSolution) {
            if (minimalSolution) tryPlay(levelSounds, "success-minimal", "success");
            else tryPlay(levelSounds, "success");
        }

        public void LevelSweep(int nsweep) {
            if (nsweep > 1) {
                // Maps counts of 2 and up onto sweep01 to sweep10 cyclically: nsweep 2 gives
                // sweep02, 10 gives sweep10, 11 gives sweep01 and 12 gives sweep02. Counts of 1 or
                // less play nothing.
                int n = (nsweep-1)%10 + 1;
                tryPlay(levelSounds, String.Format("sweep{0:D2}", n));
            }
        }

        public void StartMusic() {
            musicCue.Play();
        }

        public void StopMusic() {
            musicCue.Stop(AudioStopOptions.Immediate);
        }

        public void SetMusicType(int boardIndex) {
            audioEngine.SetGlobalVariable("MusicType", boardIndex);
        }

        public void SetMusicType(MusicType type) {
            SetMusicType((int)type);
        }

        float dbToGain(int volumeDb) {
            // Converts decibels to linear gain as 10^(dB/20), with 20.0 forcing floating division.
            // 0 dB gives 1.0, -6 dB gives about 0.5, and anything at or below minVolumeDb gives
            // silence.
            return (volumeDb<=minVolumeDb) ? 0 : (float)Math.Pow(10, volumeDb/20.0);
        }

        /// <summary>
        /// VolumesDb[0] sets the music level, while VolumesDb[1] sets both the Default and the
        /// Voice category.
        /// </summary>
        public void SetVolumes(PlayerOptions options) {
            AudioCategory cat;
            cat = audioEngine.GetCategory("Music");
            cat.SetVolume(dbToGain(options.VolumesDb[0]));
            cat = audioEngine.GetCategory("Default");
            cat.SetVolume(dbToGain(options.VolumesDb[1]));
            cat = audioEngine.GetCategory("Voice");
            cat.SetVolume(dbToGain(options.VolumesDb[1]));
        }
    }
}
