using DralaRia.Content;
using DralaRia.Core.Events;
using DralaRia.Core.Logging;
using DralaRia.Game.Story;
using DralaRia.Game.World;
using DralaRia.Game.UI;
using DralaRia.Game.Activities;
using DralaRia.Game.Player;
using System.Collections.Generic;
using DralaRia.Game.Online;
using DralaRia.Game.Sky;
using DralaRia.Game.Sounds;

namespace DralaRia.Game.Bootstrap
{
    /// <summary>
    /// Shared references handed to game systems. No service locators,
    /// no singletons: every system receives what it needs explicitly.
    /// </summary>
    public sealed class GameContext
    {
        public LocalPlayerRegistry Players { get; } = new LocalPlayerRegistry();

        public SkyState Sky { get; } = new SkyState();

        public PhotoStore Photos { get; } = new PhotoStore();

        public GameContext(IEventBus events, ILog log, LocalizationTable text, GreyboxPalette palette, ArtLibrary art,
            UI.UiFonts fonts, Story.StoryServices story, ActivityService activities, SoundLibrary sound = null, OnlineSession online = null)
        {
            // Online stays null when no session is passed in, which is why callers use "?.".
            Online = online;
            Activities = activities;
            Events = events;
            Log = log;
            Text = text;
            Palette = palette;
            Art = art;
            Fonts = fonts;
            Story = story;
            // A null sound library becomes the silent one, so systems can play sounds without null
            // checks.
            Sound = sound ?? SoundLibrary.Silent;
        }

        public IEventBus Events { get; }
        public ILog Log { get; }
        public LocalizationTable Text { get; }
        public GreyboxPalette Palette { get; }
        public ArtLibrary Art { get; }
        public UI.UiFonts Fonts { get; }
        public StoryServices Story { get; }
        public ActivityService Activities { get; }

        /// <summary>The local minigame stats, or null when there are no activities.</summary>
        public DralaRia.Stats.IMinigameStats MinigameStats => Activities?.Stats;
        public SoundLibrary Sound { get; }

        /// <summary>The online session, or null when there is none.</summary>
        public OnlineSession Online { get; }

        public bool TryAllRides { get; set; }

        public UI.CollectionPictures Pictures { get; set; }

        public WorldMaps Maps { get; set; }
        public Story.PlayerCollections Collections { get; set; }

        /// <summary>Saving the game.</summary>
        public SavePoint Saves { get; set; }

        /// <summary>What the title screen and pause menu do.</summary>
        public GameSession Session { get; set; }

        /// <summary>The places the player has discovered, kept in the story progress.</summary>
        public HashSet<string> DiscoveredLocations => Story.Progress.Discovered;
    }
}
