using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using GTA;
using GTA.Native;
using NativeUI;
using NAudio.Wave;

namespace SelfRadio
{
    public class Main : Script
    {
        #region VARIABLE REGION
        // Set Up NativeUI
        private MenuPool MenuPool = new MenuPool();
        private UIMenu MainMenu;

        // Volume bar drawn through the TimerBarPool
        private BarTimerBar VolumeBar = new BarTimerBar("VOLUME");

        private DirectoryInfo directoryInfo;
        /// <summary>
        /// Holds track names without extension, in the same order as the GetFiles("*.mp3") listing,
        /// so menu index i is file i.
        /// </summary>
        private List<string> userMusic = new List<string>();

        private ScriptSettings IniFile;

        private Keys SelfRadioMenuKey;

        private bool playedFirstSong = false;

        private bool isShuffle;

        private int currentFileIndex;

        /// <summary>
        /// Carries the chosen volume over to every newly created channel; starts at full volume.
        /// </summary>
        private float saveVolume = 1.0f;

        private Mp3FileReader mp3Reader;
        private WaveChannel32 waveChannel;
        private DirectSoundOut player = new DirectSoundOut();

        /// <summary>
        /// Relative path, so it resolves against the process working directory rather than this
        /// script's file.
        /// </summary>
        private string userMusicDirectory = ".\\scripts\\Self Radio Music";
        #endregion

        public Main()
        {
            IniFile = ScriptSettings.Load("scripts\\SelfRadio.ini");
            // Falls back to J when the ini has no usable value.
            SelfRadioMenuKey = IniFile.GetValue<Keys>("Keys", "SelfRadioMenuKey", Keys.J);
            isShuffle = IniFile.GetValue<bool>("Settings", "Shuffle", true);

            #region MENU BUILDING REGION
            // This is pretty straightforward
            MainMenu = new UIMenu("", "SELF RADIO", new Point(0, -107));
            MenuPool.Add(MainMenu);
            MainMenu.SetMenuWidthOffset(11);

            // Makes the background invisible
            MainMenu.SetBannerType(new UIResRectangle(new Point(0, 0), new Size(0, 0), Color.FromArgb(0, 0, 0, 0)));

            // Build menu buttons, these "InstructionalButton" stuff are like the "DRAW_INSTRUCTIONAL_BUTTON" natives in R* scripting
            MainMenu.AddInstructionalButton(new InstructionalButton(GTA.Control.Jump, "Play/Pause"));

            // Cover raises the volume in OnTick.
            MainMenu.AddInstructionalButton(new InstructionalButton(GTA.Control.Cover, ""));

            // SelectWeapon lowers the volume in OnTick.
            MainMenu.AddInstructionalButton(new InstructionalButton(GTA.Control.SelectWeapon, "Volume"));

            // Search the directory for all the .mp3 files
            directoryInfo = new DirectoryInfo(userMusicDirectory);
            // A missing folder lists nothing, so the menu key reports that no files were found.
            for (int i = 0; directoryInfo.Exists && i < directoryInfo.GetFiles("*.mp3").Length; i++)
            {
                userMusic.Add(Path.GetFileNameWithoutExtension(directoryInfo.GetFiles("*.mp3")[i].FullName));
            }

            // Pretty straightforward to explain. Buttons exist as file names in one directory.
            for (int i = 0; i < userMusic.Count; i++)
            {
                MainMenu.AddItem(new UIMenuItem(userMusic[i]));
            }

            // If you don't know what happens here, what are you doing?
            MainMenu.OnItemSelect += (sender, item, index) =>
            {
                // Stops the player and releases the previous track's device and file.
                player.Stop();
                player.Dispose();
                if (mp3Reader != null)
                    mp3Reader.Dispose();

                // Initialize file variables and loading the selected file
                mp3Reader = new Mp3FileReader(directoryInfo.GetFiles("*.mp3")[index].FullName);
                waveChannel = new WaveChannel32(mp3Reader);

                // A new channel would start at its own default volume, so the saved level is
                // reapplied.
                waveChannel.Volume = saveVolume;

                // With padding off, the stream really ends and the player reaches Stopped.
                // OnTick's auto-advance waits for that state.
                waveChannel.PadWithZeroes = false;

                // Prepare the player, load the song, play it.
                player = new DirectSoundOut();
                player.Init(waveChannel);
                player.Play();

                // A little visual effect
                UI.ShowSubtitle("Now Playing: " + Path.GetFileNameWithoutExtension(directoryInfo.GetFiles("*.mp3")[index].FullName));

                // Handles the badge indicator
                for (int i = 0; i < MainMenu.MenuItems.Count; i++)
                    MainMenu.MenuItems[i].SetRightBadge(UIMenuItem.BadgeStyle.None);
                // Only the playing track keeps the badge.
                MainMenu.MenuItems[index].SetRightBadge(UIMenuItem.BadgeStyle.NeedDrop);

                // Gates the auto-advance. Before any pick, the initial player is also Stopped and
                // must not trigger a track.
                if (!playedFirstSong)
                    playedFirstSong = true;
                // Just what it says
                currentFileIndex = index;
            };

            // Little fix
            MainMenu.OnMenuClose += (sender) =>
            {
                // Reopening the menu starts on the playing track instead of wherever the cursor
                // was left.
                MainMenu.CurrentSelection = currentFileIndex;
            };

            // Add VolumeBar to TimerBarPool
            TimerBarPool.Add(VolumeBar);

            // Finally refresh the menu index
            MainMenu.RefreshIndex();
            #endregion

            // Call OnTick to draw and handle the menu as well as play next song if enabled.
            Tick += OnTick;
            KeyDown += OnKeyDown;
        }

        #region MAIN AREA
        private void OnTick(object sender, EventArgs e)
        {
            if (MainMenu.Visible)
            {
                // The volume bar only shows while the menu is open.
                TimerBarPool.Draw();
                if (player != null)
                {
                    if (Game.IsControlJustPressed(0, GTA.Control.Jump)) // Play/Pause
                    {
                        if (player.PlaybackState == PlaybackState.Playing)
                        {
                            player.Pause();
                        }
                        else
                        {
                            player.Play();
                        }
                    }
                }

                if (waveChannel != null)
                {
                    if (Game.IsControlJustPressed(0, GTA.Control.Cover)) // Increase Volume
                    {
                        // Step of 0.05, clamped to 1. For example, 0.98 + 0.05 becomes 1.0.
                        waveChannel.Volume += 0.05f;
                        if (waveChannel.Volume >= 1f)
                        {
                            waveChannel.Volume = 1f;
                        }
                        saveVolume = waveChannel.Volume;
                    }
                    else if (Game.IsControlJustPressed(0, GTA.Control.SelectWeapon)) // Decrease Volume
                    {
                        waveChannel.Volume -= 0.05f;
                        // Clamped at 0 so the volume never goes negative.
                        if (waveChannel.Volume <= 0f)
                        {
                            waveChannel.Volume = 0f;
                        }
                        saveVolume = waveChannel.Volume;
                    }
                }
                if (waveChannel != null)
                {
                    // Volume is already 0 to 1, so it maps straight to the bar. 0.6 fills 90 of
                    // 150 px.
                    VolumeBar.Percentage = waveChannel.Volume;
                }
            }


            // If shuffle is enabled and the first song has played, all this play the next song
            if (isShuffle && playedFirstSong && player.PlaybackState == PlaybackState.Stopped)
            {
                currentFileIndex++; // Add to current song
                // Wraps to the start. With 5 tracks, index 4 becomes 5, which is more than 4, so
                // it becomes 0.
                if (currentFileIndex > userMusic.Count - 1)
                {
                    currentFileIndex = 0;
                }
                player.Stop();
                player.Dispose();
                mp3Reader.Dispose();

                // Same as "MainMenu.OnItemSelect" as well as the same thing to initialize the song.
                mp3Reader = new Mp3FileReader(directoryInfo.GetFiles("*.mp3")[currentFileIndex].FullName);
                waveChannel = new WaveChannel32(mp3Reader);

                waveChannel.Volume = saveVolume;

                waveChannel.PadWithZeroes = false;
                player = new DirectSoundOut();
                player.Init(waveChannel);
                player.Play();
                UI.ShowSubtitle("Now Playing: " + Path.GetFileNameWithoutExtension(directoryInfo.GetFiles("*.mp3")[currentFileIndex].FullName));
                for (int i = 0; i < MainMenu.MenuItems.Count; i++)
                    MainMenu.MenuItems[i].SetRightBadge(UIMenuItem.BadgeStyle.None);
                MainMenu.MenuItems[currentFileIndex].SetRightBadge(UIMenuItem.BadgeStyle.NeedDrop);
                // Moves the cursor so the highlight follows the track.
                MainMenu.CurrentSelection = currentFileIndex;
            }
            // If shuffle is disabled, don't do the logic above and set everything to none when all songs are played. Otherwise it would continue to crash.
            else if (!isShuffle && player.PlaybackState == PlaybackState.Stopped)
            {
                for (int i = 0; i < MainMenu.MenuItems.Count; i++)
                    MainMenu.MenuItems[i].SetRightBadge(UIMenuItem.BadgeStyle.None);
            }
            // Must run every tick to draw the menu and handle its input.
            MenuPool.ProcessMenus();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == SelfRadioMenuKey) // Open Menu key
            {
                // Uses the count from startup. Files added later are not seen.
                if (userMusic.Count <= 0)
                {
                    UI.ShowSubtitle("No MP3 files were found!", 3000);
                }
                else
                    MainMenu.Visible = true;
            }
        }
        #endregion
    }
}
