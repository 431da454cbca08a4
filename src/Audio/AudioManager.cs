/*
 * Plays background music through XACT cues and one-shot sound effects through pooled
 * SoundEffectInstance slots, as a GameComponent updated every frame. PlaySong replaces the current
 * cue. MusicVolume, fades and pause/resume go to the XACT "Music" category while a cue exists and
 * to MediaPlayer otherwise. PlaySound loads effects on demand, limits duplicates and fills one of
 * eight slots; Update reclaims stopped slots, pumps the audio engine and advances any fade.
 * Toggling the component's Enabled pauses or resumes everything, while MusicEnabled and
 * SoundEnabled block new playback and pause or stop what is running.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace Audio {

    /// <summary>
    /// Chooses the volume CancelFade leaves behind: the fade's start, its end, or (Current)
    /// whatever value the fade had reached.
    /// </summary>
    public enum FadeCancelOptions {
        Source,
        Target,
        Current
    }

    public class AudioManager : GameComponent {

        /// <summary>
        /// Upper bound on simultaneous sound effects; a PlaySound call that finds every slot
        /// occupied is dropped without error.
        /// </summary>
        const int MaxSounds = 8;

        /// <summary>
        /// Separate content manager rooted at the constructor's folder, so UnloadContent frees only
        /// what this class loaded.
        /// </summary>
        ContentManager content;

        AudioEngine engine;
        WaveBank waveBank;
        SoundBank soundBank;

        /// <summary>
        /// The single active music cue from the sound bank; while it is null, volume and fade
        /// handling switch to MediaPlayer.
        /// </summary>
        Cue cue;

        Dictionary<string, Song> songs = new Dictionary<string, Song>();
        Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();


        /// <summary>
        /// Parallel arrays indexed by slot: the live instance and the name it was started with. A
        /// freed slot holds null and an empty name, and PlaySound's duplicate checks read these
        /// names.
        /// </summary>
        SoundEffectInstance[] playingSounds = new SoundEffectInstance[MaxSounds];
        String[] currentPlayingSounds = new String[MaxSounds];

        private Song currentSong;
        private bool isMusicPaused;
        /// <summary>
        /// Default fade runs from 1 to 1 over zero seconds, so reading it before any FadeSong
        /// yields volume 1.
        /// </summary>
        private MusicFadeEffect fadeEffect = new MusicFadeEffect(1.0f, 1.0f, 0.0f);
        private bool isFading = false;
        /// <summary>
        /// Copy of the last volume written to the Music category, returned by the MusicVolume
        /// getter while a cue exists.
        /// </summary>
        private float musicCategoryVolume = 1.0f;

        public string CurrentSong
        {
            get;
            private set;
        }

        public float MusicVolume
        {
            get
            {
                return cue != null ? musicCategoryVolume : MediaPlayer.Volume;
            }
            set
            {
                // Must mirror the getter: with a cue, the XACT category is set and cached; without
                // one, MediaPlayer holds the value itself.
                if (cue != null)
                {
                    engine.GetCategory("Music").SetVolume(value);
                    musicCategoryVolume = value;
                }
                else
                {
                    MediaPlayer.Volume = value;
                }
            }
        }

        public bool IsFading
        {
            get
            {
                return isFading;
            }
        }

        /// <summary>
        /// Write-only switch. Disabling pauses music but leaves isMusicPaused untouched, so
        /// PauseSong/ResumeSong bookkeeping survives the toggle; while disabled, PlaySong returns
        /// before creating a cue.
        /// </summary>
        public bool MusicEnabled
        {
            set
            {
                musicEnabled = value;

                if (!musicEnabled)
                {
                    // pause the music
                    MediaPlayer.Pause();
                    if (cue != null)
                    {
                        cue.Pause();
                    }
                }
                else
                {
                    // resume the music
                    MediaPlayer.Resume();
                    if (cue != null)
                    {
                        cue.Resume();
                    }
                }
            }
        }

        /// <summary>
        /// Write-only switch. Disabling stops playing instances, but their slots stay occupied
        /// until Update sees the Stopped state and frees them; while disabled, PlaySound returns at
        /// once.
        /// </summary>
        public bool SoundEnabled
        {
            set
            {
                soundEnabled = value;

                if (!soundEnabled)
                {
                    // stop all sounds if they are now disabled
                    for (int i = 0; i < playingSounds.Length; i++)
                    {
                        if (playingSounds[i] != null && playingSounds[i].State == SoundState.Playing)
                        {
                            playingSounds[i].Stop();
                        }
                    }
                }
            }
        }

        bool musicEnabled = true;
        bool soundEnabled = true;

        /// <summary>
        /// Maps onto the global SoundEffect master volume, so it affects every sound effect in the
        /// game, not just those started here.
        /// </summary>
        public float SoundVolume
        {
            get
            {
                return SoundEffect.MasterVolume;
            }
            set
            {
                SoundEffect.MasterVolume = value;
            }
        }

        public bool IsSongActive
        {

            get
            {
                // False whenever MediaPlayer volume is zero, even if a cue is playing; otherwise
                // reports whether the cue is playing.
                if (MediaPlayer.Volume == 0) { return false; }
                if (cue == null) { return false; }
                return cue.IsPlaying;
                
            }

        }

        public Cue CurrentCue
        {
            get
            {
                return cue;
            }
        }

        public bool IsSongPaused
        {
            get
            {
                return currentSong != null && isMusicPaused;
            }
        }


        public AudioManager(Game game)
            : this(game, game.Content.RootDirectory)
        {
        }

        public AudioManager(Game game, string contentFolder)
            : base(game)
        {
            // Assets go through this manager, but the XACT engine, sound bank and wave bank below
            // are opened from fixed paths regardless of contentFolder.
            content = new ContentManager(game.Content.ServiceProvider, contentFolder);
           engine = new AudioEngine("Content/Sounds/Pixelosity.xgs");
            soundBank = new SoundBank(engine, "Content/Sounds/Sound Bank.xsb");
            waveBank = new WaveBank(engine, "Content/Sounds/Wave Bank.xwb");

}

        public void LoadSong(string songName)
        {
            LoadSong(songName, songName);
        }

        /// <summary>
        /// Registers a Song under a name, and a repeated name throws instead of reloading. PlaySong
        /// does not read this dictionary; it plays sound-bank cues.
        /// </summary>
        public void LoadSong(string songName, string songPath)
        {
            if (songs.ContainsKey(songName))
            {
                throw new InvalidOperationException(String.Format("Song '{0}' has already been loaded", songName));
            }
            Song song = content.Load<Song>(songPath);
            songs.Add(songName, song);
        }

        public void LoadSound(string soundName)
        {
            LoadSound(soundName, soundName);
        }

        /// <summary>
        /// When the name is already present, the first load is kept and nothing is reloaded.
        /// </summary>
        public void LoadSound(string soundName, string soundPath)
        {
            if (!sounds.ContainsKey(soundName))
            {
                SoundEffect sound = content.Load<SoundEffect>(soundPath);
                sounds.Add(soundName, sound);
            }
        }

        /// <summary>
        /// Unloads everything loaded through this class's own content manager, leaving the game's
        /// main content manager alone.
        /// </summary>
        public void UnloadContent()
        {
            content.Unload();
        }

        public void PlaySong(String songName)
        {
            PlaySong(songName, false);
        }

        /// <summary>
        /// Stops and disposes any current cue before fetching a fresh one by name from the sound
        /// bank, so at most one music cue exists at a time.
        /// </summary>
        public void PlaySong(String songName, bool loop)
        {
            if(!musicEnabled)
                return;

            if (cue != null)
            {
                cue.Stop(AudioStopOptions.Immediate);
                cue.Dispose();
                cue = null;
                // Runs an engine update so the immediate stop is processed before the next cue is
                // requested.
                engine.Update();
                for(int i=0;i<1000;i++)
                    for (int j = 0; j < 1000; j++)
                    {

                    }
            }
            // Playing a new cue also resets the paused flag, so a song paused earlier doesn't make
            // the new one look paused.
            cue = soundBank.GetCue(songName);
            cue.Play();
            isMusicPaused = false;
        }

        /// <summary>
        /// Only the XACT cue is paused here; MediaPlayer playback is not touched.
        /// </summary>
        public void PauseSong()
        {
            if (cue != null && !isMusicPaused)
            {
                cue.Pause();
                isMusicPaused = true;
            }
        }

        /// <summary>
        /// Refuses to resume while music is disabled, so the MusicEnabled switch overrides a
        /// pending resume.
        /// </summary>
        public void ResumeSong()
        {
            if (cue != null && isMusicPaused && musicEnabled)
            {
                cue.Resume();
                isMusicPaused = false;
            }
        }

        /// <summary>
        /// Clears both backends: the cue is stopped and disposed, and MediaPlayer is stopped when
        /// it is tracking a song that hasn't already stopped.
        /// </summary>
        public void StopSong()
        {
            if (cue != null)
            {
                cue.Stop(AudioStopOptions.Immediate);
                cue.Dispose();
                cue = null;
                isMusicPaused = false;
            }
            if (currentSong != null && !(MediaPlayer.State == MediaState.Stopped))
            {
                MediaPlayer.Stop();
                isMusicPaused = false;
            }
        }

        /// <summary>
        /// Starts from the current MusicVolume, so a fade begun during another continues from the
        /// level the previous one reached. Update advances it on every frame that isn't paused.
        /// </summary>
        public void FadeSong(float targetVolume, float numberOfSeconds)
        {
            fadeEffect = new MusicFadeEffect(MusicVolume, targetVolume, numberOfSeconds);
            isFading = true;
        }

        /// <summary>
        /// Source and Target snap the volume to that end of the fade; Current has no case and keeps
        /// the partly faded volume. Every option ends fading.
        /// </summary>
        public void CancelFade(FadeCancelOptions option)
        {
            switch (option)
            {
                case FadeCancelOptions.Source:
                    {
                        MusicVolume = fadeEffect.SourceVolume;
                    } break;
                case FadeCancelOptions.Target:
                    {
                        MusicVolume = fadeEffect.TargetVolume;
                        break;
                    }
            }


            isFading = false;
        }

        public void PlaySound(String soundName, bool justPlay)
        {
            PlaySound(soundName, 0.4f, 0, 0, justPlay);
        }

        public void PlaySound(String soundName, float volume, bool justPlay)
        {
            PlaySound(soundName, volume, 0, 0, justPlay);
        }

        /// <summary>
        /// With justPlay false, the call is refused if any copy of this name holds a slot. With
        /// justPlay true it is refused only once two copies do: with one copy live a second starts,
        /// with two a third is dropped.
        /// </summary>
        public void PlaySound(String soundName, float volume, float pitch, float pan, bool justPlay)
        {
            if (!soundEnabled)
                return;
            if (!justPlay)
            {
                for (int i = 0; i < MaxSounds; i++)
                {
                    if (currentPlayingSounds[i] == soundName)
                    {
                        // currently playing, dont play
                        return;
                    }
                }
            }
            else
            {

                int duplicates = 0;
                for (int i = 0; i < MaxSounds; i++)
                {
                    if (currentPlayingSounds[i] == soundName)
                    {
                        // currently playing, dont play
                        duplicates++;
                    }
                }

                if (duplicates > 1)
                {
                    return;
                }
            }
            SoundEffect sfx;
            // An unknown name is loaded on demand, with the name used as the content path.
            if (!sounds.TryGetValue(soundName, out sfx))
            {
                LoadSound(soundName);
                sounds.TryGetValue(soundName, out sfx);

            }

            int index = GetAvailableSoundIndex();
            if (index != -1)
            {
                // A new instance is made on each call; the slot owns it until StopAllSounds or
                // Update disposes it.
                playingSounds[index] = sfx.CreateInstance();
                playingSounds[index].Volume = volume;
                playingSounds[index].Pitch = pitch;
                playingSounds[index].Pan = pan;
                playingSounds[index].Play();
                currentPlayingSounds[index] = soundName;
                // An instance started while the component is disabled is paused at once, so
                // OnEnabledChanged resumes it along with the rest.
                if (!this.Enabled)
                {
                    playingSounds[index].Pause();
                }
            }
        }

        /// <summary>
        /// Unlike switching SoundEnabled off, this frees the slots immediately and clears their
        /// names.
        /// </summary>
        public void StopAllSounds()
        {
            for (int i = 0; i < playingSounds.Length; i++)
            {
                if (playingSounds[i] != null)
                {
                    playingSounds[i].Stop();
                    playingSounds[i].Dispose();
                    playingSounds[i] = null;
                    currentPlayingSounds[i] = "";
                }
            }
        }

        public override void Update(GameTime gameTime)
        {

            // XACT cue playback and category volume changes take effect only through regular
            // engine updates, so this runs every frame.
            engine.Update();
            // track current playing sounds, clear those that are done
            for (int i = 0; i < playingSounds.Length; i++)
            {
                // Reclaims finished instances so GetAvailableSoundIndex can reuse their slots and
                // duplicate checks stop counting them.
                if (playingSounds[i] != null && playingSounds[i].State == SoundState.Stopped)
                {
                    playingSounds[i].Dispose();
                    playingSounds[i] = null;
                    currentPlayingSounds[i] = "";
                }
            }

            // track playing music
            if (currentSong != null && MediaPlayer.State == MediaState.Stopped)
            {
                currentSong = null;
                CurrentSong = null;
                isMusicPaused = false;
            }


            // The fade is frozen while music is paused. On the frame it finishes, the final target
            // volume is still applied below, because the volume is read after isFading is cleared.
            if (isFading && !isMusicPaused)
            {
                if (fadeEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds))
                {
                    isFading = false;

                }
                if (cue != null)
                {
                    engine.GetCategory("Music").SetVolume(fadeEffect.GetVolume());
                    musicCategoryVolume = fadeEffect.GetVolume();
                }
                else
                {
                    MediaPlayer.Volume = fadeEffect.GetVolume();
                }
            }

            

            base.Update(gameTime);
        }

        /// <summary>
        /// Pause or play all sounds based on the game components enabled state
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            // get current state of the component (enabled, disabled)
            if (Enabled)
            {
                // if enabled, play sounds back if it's not been paused by the user
                for (int i = 0; i < playingSounds.Length; i++)
                {
                    if (playingSounds[i] != null)
                    {
                        // Only paused instances resume; stopped ones are left for Update to
                        // reclaim.
                        if (playingSounds[i].State == SoundState.Paused)
                        {
                            playingSounds[i].Resume();
                        }

                    }
                }

                // MediaPlayer resumes whatever the music switch says, but the cue resumes only
                // while music is enabled; music paused through PauseSong stays paused.
                if (!isMusicPaused)
                {
                    MediaPlayer.Resume();
                    if (cue != null && musicEnabled)
                    {
                        cue.Resume();
                    }
                }
            }
            else
            {
                // disabled, pause all sounds
                for (int i = 0; i < playingSounds.Length; i++)
                {
                    if (playingSounds[i] != null)
                    {
                        if (playingSounds[i].State == SoundState.Playing)
                        {
                            playingSounds[i].Pause();
                        }
                    }
                }


                MediaPlayer.Pause();
                if (cue != null)
                {
                    cue.Pause();
                }
            }

            base.OnEnabledChanged(sender, args);
        }

        /// <summary>
        /// Scans in order for the first empty slot and returns -1 when all MaxSounds slots are
        /// busy.
        /// </summary>
        int GetAvailableSoundIndex()
        {
            for (int index = 0; index < playingSounds.Length; index++)
            {
                if (playingSounds[index] == null)
                    return index;
            }
            return -1;
        }

        #region Nested Types

        /// <summary>
        /// Linear volume ramp over a duration in seconds. Being a value type, it is replaced
        /// wholesale when FadeSong assigns a new one.
        /// </summary>
        struct MusicFadeEffect
        {

            public float SourceVolume;
            public float TargetVolume;

            private float time;
            private float duration;

            public MusicFadeEffect(float sourceVolume, float targetVolume, float duration)
            {
                SourceVolume = sourceVolume;
                TargetVolume = targetVolume;

                time = 0.0f;
                this.duration = duration;
            }

            /// <summary>
            /// Adds the elapsed time and clamps it at the duration, returning true once the end is
            /// reached.
            /// </summary>
            public bool Update(float timeInSeconds)
            {
                time += timeInSeconds;

                // if we reached the end, stop the effect
                if (time >= duration)
                {
                    time = duration;
                    return true;
                }
                return false;
            }

            public float GetVolume()
            {
                // Example: from 1 to 0 over 2 s, after 0.5 s this gives Lerp(1, 0, 0.25) = 0.75. A
                // zero duration jumps straight to the target.
                return MathHelper.Lerp(SourceVolume, TargetVolume, duration > 0 ? time / duration : 1.0f);
            }

        }

        #endregion
    }
}
