using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using API_GameLibrary;
using Xunit;

namespace ServiceComponents.Tests
{
    public class GameLibraryTests
    {
        [Theory]
        [InlineData("Far Cry Primal", "far_cry_6.png", true)]                // 2 of 3 keywords
        [InlineData("Doom Eternal Deluxe Edition", "doom.jpg", false)]      // 1 of 2 once the stop words go
        [InlineData("The Game", "the_game.jpg", false)]                     // nothing but stop words
        public void GamePictureMatcher_MatchesByKeywordShare(string title, string picture, bool expected)
        {
            Assert.Equal(expected, GamePictureMatcher.IsKeywordMatch(title, picture));
        }

        [Fact]
        public void UbisoftDecoder_FindsTheSplashNearTheIconHashAndCopiesIt()
        {
            string localData = Path.Combine(Path.GetTempPath(), "ubi_" + Guid.NewGuid().ToString("N"));
            string commonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string assets = Path.Combine(commonData, @"Ubisoft\Ubisoft Game Launcher\cache\assets");
            string icons = commonData + @"\MSI\NormeLor\Game Library\Icon";
            string oldXdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            const string hash = "0123456789abcdef0123456789abcdef";
            const string splash = "45420994249b1e3e61e97ee7d7b81031.jpg";
            const string farSplash = "ffffffffffffffffffffffffffffffff.jpg";
            try
            {
                Directory.CreateDirectory(localData);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", localData);
                // The launcher's binary cache: the hash, then (within reach) this game's splash.
                var cache = new MemoryStream();
                void Put(string text) { var b = Encoding.ASCII.GetBytes(text); cache.Write(b, 0, b.Length); }
                Put("\u0001\u0002icon_image: " + hash + ".ico\u0000\u0007splash_image:\u0012" + splash + "\u0000");
                Put(new string('x', 3000) + "splash_image: " + farSplash);
                File.WriteAllBytes(Path.Combine(localData, @"Ubisoft Game Launcher\cache\configuration\configurations"), cache.ToArray());

                Assert.Null(UbisoftPerfectrDecoder.GetSplashImageByIconHash(hash)); // no picture in the launcher's assets yet

                Directory.CreateDirectory(assets);
                File.WriteAllText(Path.Combine(assets, splash), "jpg");
                string copied = UbisoftPerfectrDecoder.GetSplashImageByIconHash(hash.ToUpperInvariant());
                Assert.Equal(Path.Combine(icons, splash), copied);
                Assert.Equal("jpg", File.ReadAllText(copied));
                Assert.Null(UbisoftPerfectrDecoder.GetSplashImageByIconHash("fedcba9876543210fedcba9876543210"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldXdg);
                foreach (var dir in new[] { localData, Path.Combine(commonData, @"Ubisoft\Ubisoft Game Launcher\cache\assets"), icons })
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        // A miss waits for a network to be reported; a machine with none fails here instead of hanging.
        private static string Fetch(string url, string imageType)
        {
            var task = GogImageCacheManager.DownloadAndCacheImageWithEventAsync(url, "1207658924", imageType);
            Assert.True(task.Wait(20000), "no network reported available");
            return task.Result;
        }

        [Fact]
        public void GogImageCache_DownloadsOnAMissAndServesTheFileOnAHit()
        {
            string cacheDir = Path.Combine(Path.GetTempPath(), "gog_" + Guid.NewGuid().ToString("N"));
            typeof(GogImageCacheManager).GetField("CacheDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, cacheDir);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new HttpListener();
            server.Prefixes.Add($"http://localhost:{port}/");
            server.Start();
            try
            {
                var serve = server.GetContextAsync().ContinueWith(t =>
                {
                    byte[] body = Encoding.ASCII.GetBytes("png-bytes");
                    t.Result.Response.OutputStream.Write(body, 0, body.Length);
                    t.Result.Response.Close();
                });
                string url = $"http://localhost:{port}/images/logo.png";

                string miss = Fetch(url, "logo");
                Assert.Equal(Path.Combine(cacheDir, "1207658924_logo.png"), miss);
                Assert.Equal("png-bytes", File.ReadAllText(miss));

                server.Stop();  // a hit needs no server
                Assert.Equal(miss, Fetch(url + "?v=2", "logo"));
                // A miss that the server cannot answer gives no file.
                Assert.Null(Fetch(url, "bg"));
            }
            finally
            {
                server.Close();
                if (Directory.Exists(cacheDir)) Directory.Delete(cacheDir, true);
            }
        }
    }
}
