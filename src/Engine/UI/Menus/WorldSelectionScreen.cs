/*
 * Shows the world save files in the WorldSaves folder and lets the player play, delete or create a
 * world. Each Render call rebuilds the whole screen from fields: a 400-pixel side panel of
 * actions, then either the scrolling save list or the world-creation form, depending on
 * _inWorldCreationMode. Button listeners only change those fields (selected save, chosen size,
 * mode, scroll), and the next frame's rebuild shows the change. Save headers are read once on the
 * first frame and again after a delete, while a full save is read only when Play is pressed.
 * Creating a world turns the typed name, size and seed into a new WorldSave and passes it to
 * WorldLoadingMenu.
 */
using OpenTK.Mathematics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VoxelGame.Engine.Chunks;

namespace VoxelGame.Engine.UI.Menus
{
    public class WorldSelectionScreen : IUIMenu
    {
        // World save entries
        private WorldSaveDataDisplay[] _worldSaves = [];
        // Is the world selection menu giving a first frame? (Used to get world data)
        private bool _firstFrameCompleted;
        // Selected World
        private WorldSaveDataDisplay? _selectedWorld;

        // World Creation.
        private TextInputState _worldNameInput = new();
        /// <summary>
        /// An empty seed text is turned into a random seed by GetWorldSeedInteger when the world is
        /// created.
        /// </summary>
        private TextInputState _seedInput = new();

        /// <summary>
        /// Recomputed by WorldCreationMenu each frame and read by the Create World button in
        /// OptionsSelect; because Render builds the options panel first, the button uses the result
        /// of the previous frame's name check.
        /// </summary>
        private bool _newWorldValid = true;
        private bool _inWorldCreationMode;

        /// <summary>
        /// Each value is turned into a number in the Create World listener: 4, 8, 16 or 24.
        /// </summary>
        private enum WorldSize
        {
            Small,
            Medium,
            Large,
            Omega
        }

        /// <summary>
        /// Medium is also what SwitchToWorldCreation restores when a new creation form is opened.
        /// </summary>
        private WorldSize _selectedWorldSize = WorldSize.Medium;

        // For changing generation.
        private bool _changingWorldGeneration;

        /// <summary>
        /// Scroll offset of the save list in pixels; SelectWorld clamps it each frame and
        /// SwitchToWorldSelection resets it to 0.
        /// </summary>
        private float _worldSelectScroll;

        /// <summary>
        /// Besides the platform's invalid path and file name characters, space and period are also
        /// replaced, so "My World.v2" becomes the save name "My_World_v2".
        /// </summary>
        private readonly char[] invalidFileNameChars = Path.GetInvalidPathChars()
            .Concat(Path.GetInvalidFileNameChars())
            .Concat([' ', '.']).ToArray();

        /// <summary>
        /// Closing this screen goes back to the main menu.
        /// </summary>
        public override void Close() => UIManager.ShowUIWindow(new MainMenu());

        public override void Render(float timeDelta)
        {
            // Lazy load world data.
            if (!_firstFrameCompleted)
            {
                // Directory reads happen once on the first frame instead of on every Render call.
                LoadWorlds();
                _firstFrameCompleted = true;
            }
            // The side panel is built first so its buttons see the current mode before the rest of
            // the screen is built.
            UIManager.FinalizeMenu(OptionsSelect());
            if (_inWorldCreationMode)
            {
                UIManager.FinalizeMenu(WorldCreationMenu());
                // Returning here skips the save list and its scroll handling while the creation
                // form is shown.
                return;
            }
            UIManager.FinalizeMenu(SelectWorld(out UIElement worldSelectBack));
            // Scrolling only moves the list while the cursor is over its background; each wheel
            // step is 15 pixels, and the new value is clamped in the next SelectWorld call.
            if (worldSelectBack.IsCursorHovering())
                _worldSelectScroll -= Input.ScrollDelta() * 15f;
        }

        /// <summary>
        /// Loads all world data into the _worldSaves array.
        /// </summary>
        private void LoadWorlds()
        {
            // A missing folder gives an empty list; only *.sav files directly in the folder are
            // listed.
            string[] saves = Directory.Exists("./WorldSaves") ? Directory.GetFiles("./WorldSaves", "*.sav", SearchOption.TopDirectoryOnly) : [];

            List<WorldSaveDataDisplay> displaySaves = [];

            for (int i = 0; i < saves.Length; i++)
            {
                try
                {
                    // Only the header is read, so listing does not load any world data; the file
                    // length is taken from the same open stream.
                    WorldSaveData header = ReadWorldHeader(saves[i], out long fileSize);
                    WorldSaveDataDisplay display = new()
                    {
                        Name = header.Name,
                        SaveName = Path.GetFileNameWithoutExtension(saves[i]),
                        LastPlayed = header.LastPlayed,
                        WorldSize = ByteCountToFormated(fileSize)
                    };
                    displaySaves.Add(display);
                }
                catch (Exception e)
                {
                    // A file that cannot be read is logged and left out of the list rather than
                    // stopping the screen from loading.
                    Console.WriteLine($"Failure while getting save data for {saves[i]}, not showing save. Exception: {e}");
                }
            }

            // Most recently played saves come first.
            _worldSaves = [.. displaySaves.OrderByDescending(x => x.LastPlayed)];
        }

        /// <summary>
        /// Reads the whole save for playing, and overwrites its SaveName with the file name so the
        /// loaded save points back to the file it came from; it throws if the reader returns no
        /// save.
        /// </summary>
        private static WorldSave ReadWorldSave(string path, out long worldSize)
        {
            using (FileStream fStream = File.OpenRead(path))
            {
                using (BinaryReader reader = new(fStream))
                {
                    WorldSave.ReadWorldSave(reader, out WorldSave? save);
                    if (save == null)
                        throw new Exception("Failed to load save file, not valid format?");
                    save.Information.SaveName = Path.GetFileNameWithoutExtension(path);
                    worldSize = fStream.Length;
                    fStream.Close();
                    return save;
                }
            }
        }

        /// <summary>
        /// Same steps as ReadWorldSave but reads only the header, which is all the save list needs.
        /// </summary>
        private static WorldSaveData ReadWorldHeader(string path, out long worldSize)
        {
            using (FileStream fStream = File.OpenRead(path))
            {
                using (BinaryReader reader = new(fStream))
                {
                    WorldSave.ReadHeaderOnly(reader, out WorldSaveData? saveData);
                    if (saveData == null)
                        throw new Exception("Failed to load save header file, not valid format?");
                    saveData.SaveName = Path.GetFileNameWithoutExtension(path);
                    worldSize = fStream.Length;
                    fStream.Close();
                    return saveData;
                }
            }
        }

        /// <summary>
        /// Formats a byte count with binary units: each threshold is a power of two (2^10 for KB up
        /// to 2^60 for EB), and each branch shifts by ten bits less than its unit so that the
        /// division by 1024 below keeps a fraction. For example, 1,572,864 bytes is at least 2^20,
        /// so it becomes 1572864 &gt;&gt; 10 = 1536, then 1536 / 1024 = 1.5, printed as "1.5 MB".
        /// </summary>
        private static string ByteCountToFormated(long i)
        {
            // Thresholds compare the magnitude, so negative counts pick a unit the same way as
            // positive ones.
            long absolute_i = (i < 0 ? -i : i);
            string suffix;
            double readable;
            if (absolute_i >= 0x1000000000000000) // Exabyte
            {
                suffix = "EB";
                readable = i >> 50;
            }
            else if (absolute_i >= 0x4000000000000) // Petabyte
            {
                suffix = "PB";
                readable = i >> 40;
            }
            else if (absolute_i >= 0x10000000000) // Terabyte
            {
                suffix = "TB";
                readable = i >> 30;
            }
            else if (absolute_i >= 0x40000000) // Gigabyte
            {
                suffix = "GB";
                readable = i >> 20;
            }
            else if (absolute_i >= 0x100000) // Megabyte
            {
                suffix = "MB";
                readable = i >> 10;
            }
            else if (absolute_i >= 0x400) // Kilobyte
            {
                suffix = "KB";
                readable = i; // Divide by 1024 to get fractional value
            }
            else
            {
                // Counts under 1024 are printed whole, for example "512 B".
                return i.ToString("0 B"); // Byte
            }
            readable /= 1024;

            // Up to two decimals with a space before the unit, so exactly 2 MiB prints "2 MB".
            return readable.ToString("0.## ") + suffix;
        }

        /// <summary>
        /// Rows are 75 pixels tall and 100 pixels apart in a panel centred to the right of the
        /// 400-pixel side panel; the background is returned so Render can test whether the cursor
        /// is over the list.
        /// </summary>
        private UIMenu SelectWorld(out UIElement scrollBackground)
        {
            UIManager.StartMenu();

            float screenX = UIManager.ScreenSize.X;
            float elementWidth = screenX - 400f;

            float screenY = UIManager.ScreenSize.Y;

            UIManager.MenuPosition(new(screenX / 2f + 200, screenY / 2f), CenterPoint.Center);

            scrollBackground = new ImageElement(new(0f, 0f), new(elementWidth, screenY + 150f), 0f, new(255, 255, 255, 50), UISprites.Get(UISpriteID.Blank));

            UIManager.AddUIElement(scrollBackground);

            // Height of all rows: n rows of 75 pixels with 25-pixel gaps, so 5 saves take 5 * 100
            // - 25 = 475 pixels.
            float worldSaveAreaHeight = _worldSaves.Length * 100 - 25;
            // Scrolling is only possible when the rows are taller than the screen less a 75-pixel
            // margin; with screenY 720 and 10 saves the range is 975 - 720 + 75 = 330.
            float scrollRange = worldSaveAreaHeight - screenY + 75f;

            _worldSelectScroll = MathHelper.Clamp(_worldSelectScroll, 0f, scrollRange);

            // Centre of the first row: a short list is centred vertically, a long one starts 75
            // pixels below the top edge. With screenY 720 and 3 saves, min(285, 137.5 - 37.5) =
            // 100, so rows sit at 100, 0 and -100.
            Vector2 scrollStart = new(0, MathHelper.Min(screenY / 2f - 75f, worldSaveAreaHeight / 2f - 37.5f)
                + _worldSelectScroll);

            for (int i = 0; i < _worldSaves.Length; i++)
            {
                Vector2 position = scrollStart - Vector2.UnitY * 100 * i;
                // Rows more than 75 pixels beyond the top or bottom edge are not built at all.
                if (position.Y - 75f < screenY / 2f && position.Y + 75f > -screenY / 2f)
                {
                    // A per-row copy is captured so each button's listener selects its own entry
                    // rather than whatever the loop variable holds when it runs.
                    WorldSaveDataDisplay temp = _worldSaves[i];
                    UIManager.AddUIElement(new ButtonElement("", 20, UISprites.Get(UISpriteID.Blank), position, new Vector2(elementWidth, 75f)).AddListener(() =>
                    {
                        _selectedWorld = temp;
                    }).SetDisabled(temp == _selectedWorld));
                    // The four texts sit 25 pixels in from the row's edges: display name top left,
                    // save file name bottom left, last played time bottom right, file size top
                    // right.
                    UIManager.AddUIElement(new TextElement(position - (Vector2.UnitX * (elementWidth / 2 - 25)) + (Vector2.UnitY * 17.5f), 0f, Color4.White, Font.DefaultFont, _worldSaves[i].Name, 25f, TextElement.TextAlignment.TopLeft));
                    UIManager.AddUIElement(new TextElement(position - (Vector2.UnitX * (elementWidth / 2 - 25)) - (Vector2.UnitY * 30f), 0f, Color4.Gray, Font.DefaultFont, _worldSaves[i].SaveName, 15f, TextElement.TextAlignment.BottomLeft));

                    UIManager.AddUIElement(new TextElement(position + (Vector2.UnitX * (elementWidth / 2 - 25)) - (Vector2.UnitY * 30f), 0f, Color4.White, Font.DefaultFont, _worldSaves[i].LastPlayed.ToString("MM/dd/yyyy, hh:mm tt"), 15f, TextElement.TextAlignment.BottomRight));
                    UIManager.AddUIElement(new TextElement(position + (Vector2.UnitX * (elementWidth / 2 - 25)) + (Vector2.UnitY * 17.5f), 0f, Color4.White, Font.DefaultFont, "File Size: " + _worldSaves[i].WorldSize, 15f, TextElement.TextAlignment.TopRight));
                }
            }

            return UIManager.EndMenu();
        }

        private UIMenu WorldCreationMenu()
        {
            // Assumed valid at the start of each frame and set false by the checks below.
            _newWorldValid = true;
            float screenX = UIManager.ScreenSize.X;
            float screenY = UIManager.ScreenSize.Y;
            UIManager.AddUIElement(new ImageElement(new(screenX / 2f + 200, screenY / 2f), new(screenX - 400, screenY), 0f, new(255, 255, 255, 50), UISprites.Get(UISpriteID.Blank)));
            UIManager.StartMenu();
            UIManager.MenuPosition(new(screenX / 2f + 200, screenY / 2f), CenterPoint.Center);
            UIManager.MenuScale(100f); // Rendering numbers.

            // World Name Input.
            UIManager.AddUIElement(new TextElement(new(0, 2.5f), 0f, new(250, 174, 62, 255), Font.DefaultFont, "World Name", 0.3f, TextElement.TextAlignment.Center));
            UIManager.AddUIElement(new TextInputElement(_worldNameInput, "New World", 0.3f, UISprites.Get(UISpriteID.Blank), new(0, 1.875f), new(6, 0.75f)));

            // The name check uses the sanitised file name, so two display names that sanitise to
            // the same file name count as a clash.
            string saveName = ReplaceInvalidChars(_worldNameInput.Value);
            bool nameInvalid = string.IsNullOrEmpty(saveName) || SaveNameExists(saveName);

            if (nameInvalid)
                _newWorldValid = false;

            // Red text explains the failure: an empty name first, otherwise an existing file; a
            // valid name shows the file name it will be saved under.
            UIManager.AddUIElement(new TextElement(new(-2.9f, 1.25f), 0f, nameInvalid? Color4.Red : Color4.White, Font.DefaultFont, nameInvalid ? string.IsNullOrEmpty(saveName)? "World name required" : "Save name already used" : "Save Name: " + saveName, 0.15f, TextElement.TextAlignment.BottomLeft));


            // World Size Select.
            UIManager.AddUIElement(new TextElement(new(0, 0.75f), 0f, new(250, 174, 62, 255), Font.DefaultFont, "World Size", 0.3f, TextElement.TextAlignment.Center));
            // The four size buttons act as a radio group: the selected size is shown disabled and
            // each click changes the selection for the next frame.
            UIManager.AddUIElement(new ButtonElement("Small", 0.2f, UISprites.Get(UISpriteID.Blank), new(-3, 0), new(1.75f, 0.75f)).SetDisabled(_selectedWorldSize == WorldSize.Small).AddListener(() =>
            {
                _selectedWorldSize = WorldSize.Small;
            }));
            UIManager.AddUIElement(new ButtonElement("Medium", 0.2f, UISprites.Get(UISpriteID.Blank), new(-1, 0), new(1.75f, 0.75f)).SetDisabled(_selectedWorldSize == WorldSize.Medium).AddListener(() =>
            {
                _selectedWorldSize = WorldSize.Medium;
            }));
            UIManager.AddUIElement(new ButtonElement("Large", 0.2f, UISprites.Get(UISpriteID.Blank), new(1, 0), new(1.75f, 0.75f)).SetDisabled(_selectedWorldSize == WorldSize.Large).AddListener(() =>
            {
                _selectedWorldSize = WorldSize.Large;
            }));
            UIManager.AddUIElement(new ButtonElement("Omega", 0.2f, UISprites.Get(UISpriteID.Blank), new(3, 0), new(1.75f, 0.75f)).SetDisabled(_selectedWorldSize == WorldSize.Omega).AddListener(() =>
            {
                _selectedWorldSize = WorldSize.Omega;
            }));

            // Multiplayer Options.
            UIManager.AddUIElement(new TextElement(new(0, -0.75f), 0f, new(250, 174, 62, 255), Font.DefaultFont, "Multiplayer", 0.3f, TextElement.TextAlignment.Center));
            // The LAN button is built disabled, with a grey square beside it.
            UIManager.AddUIElement(new ButtonElement("Open to LAN", 0.2f, UISprites.Get(UISpriteID.Blank), new(0.395f, -1.5f), new(4, 0.75f)).SetDisabled(true));
            UIManager.AddUIElement(new ImageElement(new(-2.2f, -1.5f), new(0.75f, 0.75f), 0f, Color4.Gray, UISprites.Get(UISpriteID.Blank)));

            // World Seed.
            UIManager.AddUIElement(new TextElement(new(0, -2.25f), 0f, new(250, 174, 62, 255), Font.DefaultFont, "Seed", 0.3f, TextElement.TextAlignment.Center));
            // The placeholder text shows that an empty seed gives a random one.
            UIManager.AddUIElement(new TextInputElement(_seedInput, "Random Seed", 0.3f, UISprites.Get(UISpriteID.Blank), new(0, -2.85f), new(6, 0.75f)));

            return UIManager.EndMenu();
        }


        /// <summary>
        /// An empty string gives a random seed in [0, int.MaxValue); any other text is hashed, so
        /// the same text always gives the same seed. The hash starts at 23 and does hash * 31 +
        /// char for each character, for example "ab": 23 * 31 + 97 = 810, then 810 * 31 + 98 =
        /// 25208.
        /// </summary>
        private int GetWorldSeedInteger(string seedString)
        {
            if (string.IsNullOrEmpty(seedString))
            {
                Random r = new();
                return r.Next(0, int.MaxValue);
            }
            else
            {
                // Overflow wraps instead of throwing, so long seed texts still give a seed, which
                // may be negative.
                unchecked
                {
                    int hash = 23;
                    foreach (char item in seedString)
                    {
                        hash = hash * 31 + item;
                    }
                    return hash;
                }
            }
        }

        /// <summary>
        /// Every invalid character becomes its own underscore, so "a..b" becomes "a__b"; runs are
        /// not merged.
        /// </summary>
        private string ReplaceInvalidChars(string filename)
        {
            return string.Join("_", filename.Split(invalidFileNameChars));
        }

        /// <summary>
        /// Looks for the same path the Create and Delete code use, in the WorldSaves folder with a
        /// .sav extension.
        /// </summary>
        private static bool SaveNameExists(string name)
        {
            return File.Exists(Path.Combine("./WorldSaves", name + ".sav"));
        }

        /// <summary>
        /// New input states and the default size keep text and choices from an earlier creation
        /// attempt out of the new form.
        /// </summary>
        private void SwitchToWorldCreation()
        {
            _inWorldCreationMode = true;
            _changingWorldGeneration = false;

            // Reset.
            _worldNameInput = new();
            _seedInput = new();
            _selectedWorldSize = WorldSize.Medium;
        }

        /// <summary>
        /// The selection is kept and the list is not reloaded; only the scroll position is reset.
        /// </summary>
        private void SwitchToWorldSelection()
        {
            _inWorldCreationMode = false;
            _worldSelectScroll = 0f;
        }

        /// <summary>
        /// The side panel is anchored at the screen's bottom left and is 400 pixels wide; its
        /// buttons depend on whether the creation form is open.
        /// </summary>
        private UIMenu OptionsSelect()
        {
            // Create background Selection
            UIManager.StartMenu();
            float height = UIManager.ScreenSize.Y;
            UIManager.MenuPosition(new(0f, 0f), CenterPoint.BottomLeft);
            UIManager.AddUIElement(new ImageElement(Vector2.Zero, new(400f, UIManager.ScreenSize.Y), 0f, Color4.Gray, UISprites.Get(UISpriteID.Blank)));
            // Add options.
            if (_inWorldCreationMode)
            {
                // Create World
                UIManager.AddUIElement(new ButtonElement("Create World", 20f, UISprites.Get(UISpriteID.Blank), new(0f, 100f), new(350f, 75f)).AddListener(() =>
                {
                    // Every enum value is handled below, so the starting value of 1 is only kept
                    // if a size outside the four cases is selected.
                    int worldSize = 1;
                    switch (_selectedWorldSize)
                    {
                        case WorldSize.Small:
                            worldSize = 4;
                            break;
                        case WorldSize.Medium:
                            worldSize = 8;
                            break;
                        case WorldSize.Large:
                            worldSize = 16;
                            break;
                        case WorldSize.Omega:
                            worldSize = 24;
                            break;
                    }

                    // Generate new world.
                    World newWorld = new();

                    // Create Save.
                    WorldSave newSave = new()
                    {
                        Information = new()
                        {
                            Name = _worldNameInput.Value,
                            SaveName = ReplaceInvalidChars(_worldNameInput.Value),
                            LastPlayed = DateTime.Now,
                            WorldTime = 0f,
                            WorldSize = worldSize,
                            WorldSeed = GetWorldSeedInteger(_seedInput.Value),
                            CurrentTick = 0
                        }
                    };

                    // Open world menu.
                    UIManager.ShowUIWindow(new WorldLoadingMenu(newWorld, newSave));
                }).SetDisabled(!_newWorldValid));

                // Generation Settings.
                UIManager.AddUIElement(new ButtonElement("World Settings", 20f, UISprites.Get(UISpriteID.Blank), new(0f, 0f), new(350f, 75f)).AddListener(() =>
                {
                    // The two settings buttons behave as tabs: the open one is shown disabled,
                    // with its own disabled colour.
                    _changingWorldGeneration = false;
                }).SetDisabledColors(null, new Color4(5, 22, 44, 255)).SetDisabled(!_changingWorldGeneration));

                UIManager.AddUIElement(new ButtonElement("Generation Settings", 18f, UISprites.Get(UISpriteID.Blank), new(0f, -100f), new(350f, 75f)).AddListener(() =>
                {
                    _changingWorldGeneration = true;
                }).SetDisabledColors(null, new Color4(5, 22, 44, 255)).SetDisabled(true));

                // Cancel
                UIManager.AddUIElement(new ButtonElement("Cancel", 20f, UISprites.Get(UISpriteID.Blank), new(0, -height / 2f + 100f), new(350f, 75f)).AddListener(SwitchToWorldSelection));
            }
            else
            {
                // Play
                UIManager.AddUIElement(new ButtonElement("Play Selected", 20f, UISprites.Get(UISpriteID.Blank), new(0, 100f), new(350f, 75f)).AddListener(() =>
                {
                    // Checked again inside the listener although the button is disabled without a
                    // selection.
                    if (_selectedWorld != null)
                    {
                        // The full save is read here, at the moment Play is pressed, from the file
                        // named by the selected entry.
                        UIManager.ShowUIWindow(new WorldLoadingMenu(new(), ReadWorldSave("./WorldSaves/" + _selectedWorld.SaveName + ".sav", out long _)));
                    }
                }).SetDisabled(_selectedWorld == null));

                // Delete
                UIManager.AddUIElement(new ButtonElement("Delete Selected", 20f, UISprites.Get(UISpriteID.Blank), new(0f, 0f), new(350f, 75f)).AddListener(() =>
                {
                    if (_selectedWorld != null)
                    {
                        // After deleting, the selection is cleared and the list reloaded so the
                        // removed row disappears and the Play and Delete buttons become disabled
                        // on the next frame.
                        File.Delete("./WorldSaves/" + _selectedWorld.SaveName + ".sav");
                        _selectedWorld = null;
                        LoadWorlds();
                    }
                }).SetDisabled(_selectedWorld == null));

                // Create World
                UIManager.AddUIElement(new ButtonElement("Create New World", 20f, UISprites.Get(UISpriteID.Blank), new(0f, -100f), new(350f, 75f)).AddListener(SwitchToWorldCreation));

                // Back
                UIManager.AddUIElement(new ButtonElement("Back", 20f, UISprites.Get(UISpriteID.Blank), new(0, -height / 2f + 100f), new(350f, 75f)).AddListener(UIManager.CloseUIMenu));
            }

            return UIManager.EndMenu();
        }
    }
}
