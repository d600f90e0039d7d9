/*
 * Boots the game through the harness and checks the start. It covers the greeting and user-type
 * screens with texts from the language file, asset bundles fetched from the server and reloaded
 * through AssetLoader, queued popups, guest game selection, language changes and encrypted
 * settings that outlast a restart. Booting again with kept data plays the part of a restart, so
 * the saved language and settings can be read back. Private Session fields are read by reflection
 * where a test needs the bundle URIs the game used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Game.Tests.GameHarness;

namespace Game.Tests
{
    // The start (issue 7): jobs J1, J2, J6, J7 run through the start's scene builders.
    public class StartTests
    {
        /// <summary>
        /// Called after settings or language were changed, so that what follows sees values loaded
        /// from storage.
        /// </summary>
        private static void Greeting()
        {
            Boot(keepData: true);
            Assert.True(Run(() => Shown("UI/GreetingsPanel")));
        }

        [Fact]
        public void J1_GreetingThenUserType_TextsFromLanguageFile_BundlesFromServer()
        {
            Boot();
            Assert.True(Run(() => Shown("UI/GreetingsPanel") && Singleton<Session>.I.bundlesLoaded));
            Assert.Contains("GreetingsText: Text \"Welcome to Soroban!\"", Exec("show"));
            Assert.True(Asked("unity/getDedAsset") && Asked("unity/getStaticAsset") && Asked("bundles/ded") && Asked("bundles/static"));
            Assert.Contains("Ded", Singleton<Session>.I.AssetLoader.Bundles.Keys);

            Exec("click GreetingsButton");
            string screen = Exec("show");
            Assert.False(Shown("UI/GreetingsPanel"));
            Assert.Contains("UI/UserTypePanel/GuestButton/GuestButtonText: Text \"Play as a guest\"", screen);
        }

        /// <summary>
        /// After a forced cache clear, loading the same URIs and versions must fetch bundles/static
        /// a second time. A load whose second URI doesn't exist sets isError, and a later load with
        /// the right URIs must still finish with the Static bundle.
        /// </summary>
        [Fact]
        public void Bundles_LoadAgainAfterACacheClear_AndBothAfterAFailedSecondBundle()
        {
            Boot();
            Assert.True(Run(() => Shown("UI/GreetingsPanel") && Singleton<Session>.I.bundlesLoaded));
            // Reads a non-public instance field of the current Session by name; a missing field
            // makes GetField return null, and the GetValue call then throws.
            object Field(string name) => typeof(Session).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Singleton<Session>.I);
            var uris = new[] { (Uri)Field("dedAssetUri"), (Uri)Field("staticAssetUri") };
            var versions = new[] { (uint)Field("dedAssetUriVersion"), (uint)Field("staticAssetUriVersion") };
            AssetLoader loader = Singleton<Session>.I.AssetLoader;

            loader.ForceClearCache();
            bool loaded = false;
            loader.InitLoad(() => loaded = true, uris, versions);
            Assert.True(Run(() => loaded));
            Assert.Equal(2, Count("bundles/static"));

            loader.ForceClearCache();
            loader.InitLoad(() => { }, new[] { uris[0], new Uri(Server.Url + "bundles/none") }, versions);
            Assert.True(Run(() => loader.isError));
            loaded = false;
            loader.InitLoad(() => loaded = loader.Bundles.ContainsKey("Static"), uris, versions);
            Assert.True(Run(() => loaded));
        }

        /// <summary>
        /// Two 0.1 s popups shown back to back must each fire their own callback, in the order they
        /// were shown.
        /// </summary>
        [Fact]
        public void Popups_EachMessageRunsItsOwnCallback()
        {
            Boot();
            Assert.True(Run(() => Shown("UI/GreetingsPanel")));
            var closed = new List<string>();
            Singleton<PopupController>.I.Show("one", 0.1f, callback: () => closed.Add("one"));
            Singleton<PopupController>.I.Show("two", 0.1f, callback: () => closed.Add("two"));
            Assert.True(Run(() => closed.Count == 2));
            Assert.Equal(new[] { "one", "two" }, closed);
        }

        /// <summary>
        /// A guest must find the five flash games unlocked and the olympiad locked, with the guest
        /// label as the profile name.
        /// </summary>
        [Fact]
        public void J2_Guest_GameSelectionWithAvailability_ProfileName()
        {
            Boot();
            Assert.True(Run(() => Shown("UI/GreetingsPanel") && Singleton<Session>.I.bundlesLoaded));
            Exec("click GreetingsButton");
            Exec("click GuestButton");
            Assert.True(Run(() => Shown("GameSelection") && Shown("UI/GameTypePanel")));

            string screen = Exec("show");
            foreach (string game in new[] { "PlusMinus", "Plus", "Minus", "GuessNumber", "Multiply" })
                Assert.False(Shown("GameSelection/" + game + "/Locked"), game);
            Assert.True(Shown("GameSelection/Olympiad/Locked"));
            Assert.Contains("UI/ProfilePanel/UserName: Text \"Play as a guest\"", screen);
            Assert.Contains("DedSoroban", screen);
        }

        /// <summary>
        /// Italian is set through a direct Session call; having no texts, it falls back to English,
        /// checked through GetLanguageString. The buttons then switch the greeting three times, and
        /// after a restart the language is still Russian on later screens.
        /// </summary>
        [Fact]
        public void J6_ChangeLanguage_ButtonsFollow_KeptAfterRestart()
        {
            Boot();
            Assert.True(Run(() => Shown("UI/GreetingsPanel")));
            // A language without its texts or cards falls back to English texts.
            Assert.DoesNotContain("Exception", Exec("call Session ChangeLanguage Italian"));
            Assert.Equal("Welcome to Soroban!", Session.GetLanguageString("GreetingsText"));
            // English to Russian, back and again: the current language's button is the one that can't be pressed.
            foreach (var (language, other, greeting) in new[] { ("Russian", "English", "Добро пожаловать в Соробан!"), ("English", "Russian", "Welcome to Soroban!"),
                ("Russian", "English", "Добро пожаловать в Соробан!") })
            {
                Exec("click " + language + "Button");
                string screen = Exec("show");
                Assert.Contains("GreetingsText: Text \"" + greeting + "\"", screen);
                Assert.Contains(language + "Button: Button (not interactable)", screen);
                // The newline means the other button's line ends right after "Button", with no
                // "(not interactable)" after it.
                Assert.Contains(other + "Button: Button\n", screen);
            }

            Greeting();
            Assert.Equal(SystemLanguage.Russian, Session.Language);
            Exec("click GreetingsButton");
            Assert.Contains("GuestButtonText: Text \"Играть как гость\"", Exec("show"));
            Exec("click GuestButton");
            Assert.True(Run(() => Shown("UI/GameTypePanel")));
            Assert.Contains("MapButtonText: Text \"Карта\"", Exec("show"));
        }

        /// <summary>
        /// Settings are changed through Session calls and the animation toggle; the prefs file on
        /// disk must not hold any of their key names in plain text, and after a restart all four
        /// must read back.
        /// </summary>
        [Fact]
        public void J7_Settings_StoredEncrypted_ReadBackAfterRestart()
        {
            Boot();
            Assert.True(Run(() => Shown("UI/GreetingsPanel")));
            Exec("call Session SetHintShow false");
            Exec("call Session SetFPS 60");
            Exec("call Session SetVSync false");
            Exec("click SettingsButton");
            Exec("click AnimationToggle");
            Assert.False(Session.ShowAnimation);
            string prefs = File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json"));
            foreach (string key in new[] { "showHints", "FramesPerSecond", "VSync", "showAnimation" })
                Assert.DoesNotContain(key, prefs);

            // Set to other values by hand so that 60 and 0 after the restart can only come from
            // the stored settings.
            Application.targetFrameRate = 30;
            QualitySettings.vSyncCount = 1;
            Greeting();
            // The default passed is true, so false can only come from the stored value.
            Assert.False(SecurePlayerPrefs.GetBool("showHints", true));
            Assert.False(Session.ShowHints);
            Assert.Equal(60, Application.targetFrameRate);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.False(Session.ShowAnimation);
            Exec("click SettingsButton");
            Assert.Contains("HintsToggle: Toggle off", Exec("show"));

            // Hints off: the olympiad's hint stays hidden. On: the start hint shows when the room is up, for 3 s, once.
            Exec("call UI GoOlympic");
            Assert.False(Shown("OlympicHintText"));
            Exec("click HintsToggle");
            Exec("call UI GoUserTypePanel");
            Exec("click GuestButton");
            Assert.True(Run(() => Shown("StartHintText")));
            // The 4 s wait outlasts the hint's 3 s, so if the hint shows after ShowManualStarter
            // it has been shown a second time.
            Exec("wait 4");
            Exec("call DisplayController ShowManualStarter");
            Assert.False(Shown("StartHintText"));
        }
    }
}
