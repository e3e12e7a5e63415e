/*
 * Exercises the title screen end to end through the headless host: key, mouse and pad input on the
 * cards, entering a mode and QUIT TO HOME, the city overview, the space and camera modes, the save
 * slots, the sign-in service and the room server. Before each test the constructor points both
 * network keys at a closed port and clears the save slots, so only tests that start a SignInServer
 * or RoomServer can reach one. Boot waits out the sign-in attempt, and Until polls between frames
 * with short sleeps so that the service threads can answer. EndOpening resets the opening's
 * private static phase after tests that start NEW GAME.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Swing.Stubs;
using Swing.UnityPort;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Swing.Tests
{
    /// <summary>The title screen as the start makes it: cards, save slots, the account, play online, the modes.</summary>
    public class TitleScreenTests : Scene
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every one.
        /// </summary>
        public TitleScreenTests()
        {
            // No sign-in service or room server unless a test starts one (nothing listens on port 1).
            PlayerPrefs.SetString(SwingOnline.ServerKey, "localhost:1");
            PlayerPrefs.SetString(SwingNet.ServerKey, "localhost:1");
            // Every slot and the current-slot key are cleared, so each test starts with no saved
            // games.
            for (int slot = 1; slot <= SwingSaveGame.Slots; slot++) PlayerPrefs.DeleteKey("swing.save.slot" + slot);
            PlayerPrefs.DeleteKey("swing.save.current");
            SwingNet.PlayerName = "";
        }

        /// <summary>
        /// Schedules an action this many frames after the current one.
        /// </summary>
        static void At(int after, string action) => ScriptedInput.Add(Host.Frame + after, action);

        static bool Shows(string text) => Host.Drawn.Any(d => d.text == text);

        /// <summary>Boots the game and runs frames until the sign-in service has answered or not.</summary>
        static void Boot()
        {
            Host.Boot(typeof(SwingWorldSession).Assembly);
            // Connecting ends when the sign-in service answers or fails; against port 1 it fails.
            Until(() => SwingOnline.Status != SwingOnline.State.Connecting);
            Frames(3);
        }

        /// <summary>Runs frames until done, giving the service threads time between them.</summary>
        static void Until(Func<bool> done, int most = 600)
        {
            // Stepping frames does not advance the network threads, so a 2 ms sleep between frames
            // gives them real time; most caps the wait, and the assert fails if done never held.
            for (int i = 0; i < most && !done(); i++) { Frames(1); Thread.Sleep(2); }
            Assert.True(done());
        }

        /// <summary>
        /// A unique folder under the temp path, kept apart for each call by a fresh GUID.
        /// </summary>
        static string Temp() => Path.Combine(Path.GetTempPath(), "swing-title-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void CardsAreUpAndKeysMouseAndPadMoveAndChoose()
        {
            Boot();
            Assert.True(SwingHomeScreen.Active);
            Assert.True(Shows("WELCOME TO SWING") && Shows("SANDBOX") && Shows("PLAY ONLINE") && Shows("QUIT"));
            // Keys: right to STORY, Enter opens the slots, Backspace steps back to the cards.
            At(1, "key press RightArrow");
            At(15, "key press Enter");
            Frames(20);
            Assert.True(Shows("YOUR SAVED GAMES"));
            At(1, "key press Backspace");
            Frames(3);
            Assert.True(Shows("WELCOME TO SWING"));
            // The pad: down and select is SPACE (under STORY).
            At(1, "pad stick left 0 -1");
            At(2, "pad stick left 0 0");
            At(20, "pad button south press");
            Frames(22);
            // Choosing SPACE closes the title screen.
            Assert.Equal(SwingHomeScreen.Mode.Space, SwingHomeScreen.Chosen);
            Assert.False(SwingHomeScreen.Active);
        }

        [Fact]
        public void AClickOnACardEntersItsModeWithTheSwoopAndQuitToHomeBringsTheCardsBack()
        {
            Boot();
            // (100, 270) falls on the SANDBOX card; if no mode is chosen, the message lists
            // everything drawn.
            At(1, "mouse click 100 270");
            Frames(3);
            Assert.True(SwingHomeScreen.Chosen == SwingHomeScreen.Mode.Sandbox, "no mode from the click; the screen held: " + string.Join(" | ", Host.Drawn.Select(d => d.text)));
            Assert.True(SwingHomeScreen.HudSuppressed);       // still swooping
            // 140 frames outlast the swoop, after which the HUD is no longer suppressed.
            Frames(140);
            Assert.False(SwingHomeScreen.HudSuppressed);
            Assert.False(SwingHomeScreen.BackStep());          // nothing to step back from in play
            // QuitToHome returns true only when it leaves play.
            Assert.True(SwingHomeScreen.QuitToHome());
            Assert.False(SwingHomeScreen.QuitToHome());        // the cards are already up
            Frames(5);
            Assert.True(SwingHomeScreen.Active);
            Assert.Equal(SwingHomeScreen.Mode.None, SwingHomeScreen.Chosen);
            Assert.True(Shows("WELCOME TO SWING"));
        }

        [Fact]
        public void KOpensTheCityOverviewAtItsOwnDistance()
        {
            Boot();
            var home = UnityEngine.Object.FindFirstObjectByType<SwingHomeScreen>();
            var motor = UnityEngine.Object.FindFirstObjectByType<SwingPlayerMotor>();
            At(1, "key press K");
            Frames(3);
            // The camera must sit within 5 of overviewDist from a point aimHeight above the
            // player.
            Vector3 aim = motor.transform.position + Vector3.up * home.aimHeight;
            Assert.InRange(Vector3.Distance(Camera.main.transform.position, aim), home.overviewDist - 5f, home.overviewDist + 5f);
        }

        [Fact]
        public void SpaceModePutsHimOnTheShipsDeckWhereTheSkyHasNoPull()
        {
            Boot();
            // From the first card, down is CAMERA and right of that is SPACE.
            At(1, "key press DownArrow");
            At(20, "key press RightArrow");
            At(40, "key press Enter");
            Frames(45);
            Assert.True(SwingSpace.Active);
            var motor = UnityEngine.Object.FindFirstObjectByType<SwingPlayerMotor>();
            // He arrives within 5 of the ship's altitude.
            Assert.InRange(motor.transform.position.y, SwingSpace.ShipAltitude - 5f, SwingSpace.ShipAltitude + 5f);
            // Aboard there is air and gravity; out past the deck, none at the top of the sky.
            Frames(1);
            Assert.Equal(1f, SwingSpace.GravityScale);
            // Moved 500 out on x and z at the same height, he is off the deck, where gravity drops
            // to zero.
            motor.transform.position = new Vector3(500f, SwingSpace.ShipAltitude, 500f);
            Frames(1);
            Assert.True(SwingSpace.InSpace);
            Assert.Equal(0f, SwingSpace.GravityScale, 3);
            // For a point 10 above the ceiling, CeilingVy gives a downward vertical speed.
            Assert.True(SwingSpace.CeilingVy(new Vector3(0f, SwingSpace.Ceiling + 10f, 0f), 5f, 5f, 0.02f) < 0f);
        }

        [Fact]
        public void TheCameraCardFilmsTheNewestTakeAndWithNoneSaysNothingIsRecorded()
        {
            // An empty data folder: CAMERA says so and play goes on, out of camera mode.
            if (Directory.Exists(SwingPathRecorder.Folder)) Directory.Delete(SwingPathRecorder.Folder, true);
            // DownArrow and Enter from the first card choose CAMERA.
            Boot();
            At(1, "key press DownArrow");
            At(20, "key press Enter");
            // Waits until a mode is chosen and the swoop is over; with no take, CAMERA falls back
            // to Sandbox.
            Until(() => SwingHomeScreen.Chosen != SwingHomeScreen.Mode.None && !SwingHomeScreen.HudSuppressed);
            Frames(1);
            Assert.True(Shows("nothing recorded yet"));
            Assert.False(SwingDirector.On);
            Assert.Equal(SwingHomeScreen.Mode.Sandbox, SwingHomeScreen.Chosen);

            // A take on disk: QUIT TO HOME, CAMERA again, and the director films it through its camera.
            Directory.CreateDirectory(SwingPathRecorder.Folder);
            string take = Path.Combine(SwingPathRecorder.Folder, "path_1.json");
            // A two-point take from t 0 to 1: p from z 0 to 2, and cp from (0, 2, -5) to (0, 2,
            // -3) with an identity rotation in cr.
            File.WriteAllText(take, "{\n  \"points\": [\n    {\"t\":0,\"p\":[0,0,0],\"cp\":[0,2,-5],\"cr\":[0,0,0,1],\"cf\":[60]},\n    {\"t\":1,\"p\":[0,0,2],\"cp\":[0,2,-3],\"cr\":[0,0,0,1],\"cf\":[60]}\n  ]\n}\n");
            Assert.True(SwingHomeScreen.QuitToHome());
            Frames(5);
            At(1, "key press DownArrow");
            At(20, "key press Enter");
            Until(() => SwingDirector.On);
            // Open names the file the director loaded, here the only take.
            Assert.Equal(take, SwingDirector.Open);
            Assert.Equal(SwingHomeScreen.Mode.Camera, SwingHomeScreen.Chosen);
            Frames(30);
            // The camera moves from z -5 to -3, so its midpoint is -4, and the check allows 0.5
            // either side.
            Assert.InRange(Camera.main.transform.position.z, -4.5f, -3.5f);   // half way along the take's camera
            // Its end closes the director and play goes on out of camera mode.
            Until(() => !SwingDirector.On, 60);
            // Once the take ends, play carries on in Sandbox.
            Assert.Equal(SwingHomeScreen.Mode.Sandbox, SwingHomeScreen.Chosen);
        }

        /// <summary>Takes down the story's opening that NEW GAME starts, which keeps its phase in a static.</summary>
        static void EndOpening()
        {
            // The private static field is found by name; Enum.ToObject with 0 gives the value
            // numbered 0 of the field's enum type, which takes the opening down.
            var phase = typeof(SwingStoryOpening).GetField("_phase", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            phase.SetValue(null, Enum.ToObject(phase.FieldType, 0));
        }

        [Fact]
        public void NewGameTakesTheFirstEmptySlotAndTheSlotIsKeptOnDisk()
        {
            // Slot 1 is filled before boot, so the first empty slot is 2.
            SwingSaveGame.NewGame(1);
            Boot();
            try
            {
                At(1, "key press RightArrow");
                At(15, "key press Enter");
                Frames(20);
                Assert.True(Shows("A new story, in Slot 2"));
                At(1, "key press UpArrow");                    // the list opens on slot 1, played last
                At(15, "key press Enter");
                // Enter on the NEW GAME row starts the story in slot 2.
                Frames(20);
                Assert.Equal(2, SwingSaveGame.Current);
                Assert.True(SwingSaveGame.InStory);
                Assert.True(SwingStoryOpening.Choosing);
                // PlayerPrefs are kept in PlayerPrefs.txt under the persistent data path, and that
                // file must name slot 2.
                string prefs = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"));
                Assert.Contains("swing.save.slot2", prefs);
            }
            finally { EndOpening(); }
        }

        [Fact]
        public void TheSlotsDescribeTheirGamesAndLoadingOnePlaysItsStory()
        {
            for (int slot = 1; slot <= 3; slot++) SwingSaveGame.NewGame(slot);
            PlayerPrefs.SetInt(SwingStoryOpening.PathKey, SwingStoryOpening.Villain);
            SwingSaveGame.EnterFreePlay();                     // saves slot 3, the villain's
            // The side is reset to 0, so the final check proves that loading slot 3 brought the
            // villain side back.
            PlayerPrefs.SetInt(SwingStoryOpening.PathKey, 0);
            Boot();
            At(1, "key press RightArrow");
            At(15, "key press Enter");
            Frames(20);
            Assert.True(Shows("Every slot has a game: pick one to replace"));
            Assert.True(Shows("LAST PLAYED"));
            // Each slot's line gives its side, stage and minutes played.
            Assert.Contains(Host.Drawn, d => d.text.StartsWith("Villain  ·  stage 0  ·  0 min played"));
            At(1, "key press Enter");                          // slot 3, where the list opens
            Frames(3);
            Assert.Equal(SwingHomeScreen.Mode.Story, SwingHomeScreen.Chosen);
            Assert.False(SwingHomeScreen.Active);
            Assert.Equal(SwingStoryOpening.Villain, PlayerPrefs.GetInt(SwingStoryOpening.PathKey, 0));
        }

        [Fact]
        public void ReplacingAFullSlotAsksFirstAndNoKeepsIt()
        {
            for (int slot = 1; slot <= 3; slot++) SwingSaveGame.NewGame(slot);
            SwingSaveGame.EnterFreePlay();
            // Slot 1's serial is kept to tell whether the slot was overwritten.
            int serial = SwingSaveGame.Peek(1).serial;
            Boot();
            try
            {
                At(1, "key press RightArrow");
                At(15, "key press Enter");
                // Three UpArrows from where the list opens reach NEW GAME at the top.
                for (int i = 0; i < 3; i++) At(30 + 15 * i, "key press UpArrow");
                At(80, "key press Enter");                     // NEW GAME, with every slot full
                Frames(82);
                Assert.True(Shows("PICK A GAME TO REPLACE"));
                At(1, "key press Enter");                      // SLOT 1
                Frames(3);
                Assert.True(Shows("START OVER IN SLOT 1?"));
                At(1, "key press Enter");                      // the cursor starts on NO
                Frames(3);
                Assert.Equal(serial, SwingSaveGame.Peek(1).serial);
                // Enter on SLOT 1 asks again, and UpArrow moves the cursor from NO to YES.
                At(1, "key press Enter");
                At(15, "key press UpArrow");
                At(30, "key press Enter");                     // YES
                Frames(32);
                // A new serial means slot 1 was started over, and it becomes the current slot.
                Assert.NotEqual(serial, SwingSaveGame.Peek(1).serial);
                Assert.Equal(1, SwingSaveGame.Current);
            }
            finally { EndOpening(); }
        }

        [Fact]
        public void TheAccountPageSignsUpAndTheServiceRefusesAWrongPassword()
        {
            string folder = Temp();
            // Port 0 is passed, and the port actually taken is read back from service.Port.
            using var service = new SignInServer(folder, 0);
            service.Start();
            PlayerPrefs.SetString(SwingOnline.ServerKey, "localhost:" + service.Port);
            // Signing out and clearing Declined let the sign-in page offer itself on boot.
            SwingOnline.SignOut();
            SwingOnline.Declined = false;
            Boot();
            Assert.True(Shows("SIGN IN TO SWING"));            // offered by itself once the service answers
            At(1, "key press DownArrow");
            At(15, "key press Enter");                         // CREATE ACCOUNT
            // Name, Tab to the password field, then a five-letter password, which the service
            // refuses.
            At(20, "text Mary Jane");
            At(22, "key press Tab");
            At(24, "text short");
            At(26, "key press Enter");
            Frames(28);
            // A refusal leaves the status at SignedOut with a non-empty Error.
            Until(() => SwingOnline.Status == SwingOnline.State.SignedOut && SwingOnline.Error.Length > 0);
            Assert.False(SwingOnline.SignedIn);
            Frames(1);
            Assert.Contains(Host.Drawn, d => d.text.StartsWith("The password needs 8"));
            // The text is appended to the password field, making it "shortLong-3nough", as the
            // later sign-in shows.
            At(1, "text Long-3nough");
            At(3, "key press Enter");
            Frames(4);
            Until(() => SwingOnline.SignedIn);
            Assert.Equal("Mary Jane", SwingOnline.Name);
            // The service gives the first account the id id_1.
            Assert.Equal("id_1", SwingOnline.LoginId);
            SwingOnline.SignOut();

            // The accounts outlast the service: a new one on the same folder knows her.
            service.Dispose();
            // A second service on the same folder still knows the account, so the accounts are
            // stored there.
            using var again = new SignInServer(folder, 0);
            again.Start();
            PlayerPrefs.SetString(SwingOnline.ServerKey, "localhost:" + again.Port);
            // "Long-3nough" alone is refused with the mismatch message, and the full appended
            // password is accepted.
            SwingOnline.SignIn("id_1", "Long-3nough");
            Until(() => SwingOnline.Status != SwingOnline.State.Working);
            Assert.Contains("don't match", SwingOnline.Error);
            SwingOnline.SignIn("id_1", "shortLong-3nough");
            Until(() => SwingOnline.Status != SwingOnline.State.Working);
            Assert.True(SwingOnline.SignedIn);
            Assert.Equal("Mary Jane", SwingOnline.Name);
            SwingOnline.SignOut();
        }

        /// <summary>To PLAY ONLINE, the name typed, and on to create (rows 1) or join (rows 2).</summary>
        static void OnlineTo(int rows)
        {
            // Right twice from the first card reaches PLAY ONLINE; a name is typed, then rows
            // DownArrows before Enter.
            At(1, "key press RightArrow");
            At(15, "key press RightArrow");
            At(30, "key press Enter");
            At(35, "text Peter");
            // The DownArrows come five frames apart from frame 40, Enter at 60, and 62 frames are
            // run in all.
            for (int i = 0; i < rows; i++) At(40 + 5 * i, "key press DownArrow");
            At(60, "key press Enter");
            Frames(62);
        }

        [Fact]
        public void CreatingARoomGoesIntoPlayInItsCityAndHomeLeavesIt()
        {
            // Port 0 again, with the real port read back from rooms.Port.
            using var rooms = new RoomServer(0, 4);
            rooms.Start();
            PlayerPrefs.SetString(SwingNet.ServerKey, "localhost:" + rooms.Port);
            Boot();
            OnlineTo(1);
            Assert.True(Shows("CREATE A ROOM"));
            At(1, "key press Enter");                          // CREATE, with the code it made up
            Frames(2);
            Until(() => SwingHomeScreen.Chosen == SwingHomeScreen.Mode.Multiplayer);
            Assert.True(SwingNet.InRoom);
            Assert.Equal(1, rooms.Rooms);
            Assert.NotEqual(1, SwingCityGenerator.Instance.seed);   // the room's city
            Assert.True(SwingHomeScreen.QuitToHome());
            Assert.False(SwingNet.InRoom);
            Assert.Equal(1, SwingCityGenerator.Instance.seed);      // the launch city again
            // The server drops the room once he leaves, which can take some frames, hence Until.
            Until(() => rooms.Rooms == 0);
        }

        [Fact]
        public void AnUnknownCodeShowsTheTroublePageAndCreateThisRoomMakesIt()
        {
            using var rooms = new RoomServer(0, 4);
            rooms.Start();
            PlayerPrefs.SetString(SwingNet.ServerKey, "localhost:" + rooms.Port);
            Boot();
            OnlineTo(2);
            // A code for a room nobody is in.
            At(1, "text otter-77");
            At(3, "key press Enter");
            Frames(4);
            Until(() => Shows("COULDN'T GET IN"));
            Assert.True(Shows("Nobody's in that room."));
            // A failed join creates no room on the server.
            Assert.Equal(0, rooms.Rooms);
            At(1, "key press Enter");                          // CREATE THIS ROOM
            At(15, "key press Enter");                         // CREATE
            Frames(16);
            Until(() => SwingNet.InRoom);
            Assert.Equal(1, rooms.Rooms);
        }

        [Fact]
        public void NoServerIsTroubleAtOnceAndASilentOneIsGivenUpAfterThirtySeconds()
        {
            // The constructor left the room server at port 1, where nothing listens, so the
            // failure shows at once.
            Boot();
            OnlineTo(2);
            At(1, "text TIGER42");
            At(3, "key press Enter");
            Frames(4);
            Until(() => Shows("COULDN'T GET IN"));
            Assert.True(Shows("Can't reach the server. Check your internet."));

            // A server that takes the call and never answers; the frames stand for a second each.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            // The host's frame length is shared, so it is saved here and restored in finally.
            float frame = Host.FrameSeconds;
            try
            {
                // The retry goes to the silent listener, which accepts the connection but never
                // replies.
                PlayerPrefs.SetString(SwingNet.ServerKey, "localhost:" + ((IPEndPoint)silent.LocalEndpoint).Port);
                At(1, "key press Enter");                      // TRY AGAIN
                Frames(2);
                Assert.True(Shows("GETTING IN"));
                // At one second a frame, 29 frames stay inside thirty seconds and 2 more pass it;
                // after the give-up, SwingNet.Instance is null.
                Host.FrameSeconds = 1f;
                Frames(29);
                Assert.True(Shows("GETTING IN"));
                Frames(2);
                Assert.True(Shows("Something went wrong joining that room. Try again."));
                Assert.Null(SwingNet.Instance);
            }
            finally { Host.FrameSeconds = frame; silent.Stop(); }
        }
    }
}
