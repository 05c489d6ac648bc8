/*
 * Exercises the shared library's settings, file storage, zip and gzip, encryption, downloads and
 * sound code against a temporary data folder. The constructor points the engine, XDG_CONFIG_HOME
 * and DataStorage at a fresh folder under the temp path. It also clears the LocalSettingsManager
 * and ExternalResourceLoader singletons through reflection, so each test builds them anew from
 * that folder. Dispose clears them again and deletes the folder. Download tests run a small
 * HttpListener server on a free loopback port in a background thread, then check both the files
 * written and the requests it logged. Sound tests create TestGame first, and build clips with Tone
 * or WAV bytes with Wave so samples can be compared exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using QuateVia.compression;
using QuateVia.encryption;
using QuateVia.files;
using QuateVia.http;
using QuateVia.sound;
using QuateVia.updater;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// The jobs of the shared library: settings, files, zip and gzip, encryption,
    /// downloads from a server on 127.0.0.1, the sound engines, and the random generators.
    /// </summary>
    public class SharedLibraryTests : IDisposable
    {
        /// <summary>The least Game there can be, so that Game.Instance and its events are there.</summary>
        private class TestGame : Game
        {
            /// <summary>
            /// Runs as soon as AddComponent attaches the component. It registers this object as the
            /// Game singleton and marks it running, so Game.Instance and the pause calls work
            /// without a real game scene.
            /// </summary>
            private void Awake()
            {
                _instance = this;
                gameState = GameState.RUNNING;
            }

            /// <summary>
            /// Left empty, so a module activation asked for by the code under test loads no scene.
            /// </summary>
            public override void ActivateModule(SceneName moduleType)
            {
            }
        }

        private readonly string root;
        /// <summary>
        /// A field initializer runs before the constructor body replaces LaunchConfig.Instance, so
        /// this holds the value from before the test and Dispose can put it back.
        /// </summary>
        private readonly LaunchConfig launchConfigBefore = LaunchConfig.Instance;

        public SharedLibraryTests()
        {
            // A new GUID per test instance keeps parallel or leftover runs from sharing a folder.
            root = Path.Combine(Path.GetTempPath(), "qv-shared-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Engine.DataRoot = root;
            Engine.ResourcesRoot = GameResources();
            Engine.Reset();
            // DataStorage keeps the common folder under the user's application data on Linux
            // (a folder that exists).
            Directory.CreateDirectory(Path.Combine(root, "config"));
            // The common settings folder resolves beneath this variable. Pointing it into root
            // keeps settings.ini out of the user's own folder, and the first settings test checks
            // that the path starts with root/config/.GraphoGame.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            // DataStorage is created from this Test launch config, so the config must be set
            // first.
            LaunchConfig.Instance = new LaunchConfig(GameID.Test);
            DataStorage.CreateInstance(LaunchConfig.Instance);
            // Both singletons cache themselves in private static fields. Clearing them makes the
            // next Instance access build a new object on the new folder instead of reusing one
            // left by an earlier test.
            SetStatic(typeof(LocalSettingsManager), "instance", null);
            SetStatic(typeof(ExternalResourceLoader), "_instance", null);
        }

        public void Dispose()
        {
            Engine.Reset();
            // Setting the variable to null removes it from the process environment.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            LaunchConfig.Instance = launchConfigBefore;
            SetStatic(typeof(LocalSettingsManager), "instance", null);
            // An IOException while deleting is swallowed, so cleanup does not turn into a test
            // failure.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>The game's Resources folder, QuateVia/Resources in the repository.</summary>
        private static string GameResources()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries' folder to the first folder that holds QuateVia.sln.
            // If none is found, dir ends up null and the next line throws NullReferenceException.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "QuateVia.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "QuateVia", "Resources");
        }

        /// <summary>Frames until cond holds, giving other threads real time between them.</summary>
        private static bool StepUntil(Func<bool> cond, int seconds = 10)
        {
            // The deadline is in wall-clock time, not frames, because downloads run on other
            // threads whose progress does not depend on how many frames pass.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!cond())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Engine.Step();
                // The short sleep gives worker threads real time between frames. Engine.Step
                // advances one frame, in which callbacks queued for the main thread can run.
                Thread.Sleep(2);
            }
            return true;
        }

        private static void SetStatic(Type type, string field, object value)
        {
            // Only private static fields are looked up. A wrong name makes GetField return null,
            // and SetValue then throws NullReferenceException.
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        private static TestGame StartGame()
        {
            // For an active new GameObject, AddComponent calls Awake at once, so Game.Instance is
            // already set when this returns.
            return new GameObject("Game").AddComponent<TestGame>();
        }

        // ---- settings and files ----

        [Fact]
        public void LocalSettingsAreKeptInTheCommonFolderAndReadBack()
        {
            // The folder is empty at this point, so this first access creates settings.ini holding
            // the defaults.
            LocalSettingsManager settings = LocalSettingsManager.Instance;
            FileInfo file = DataStorage.Instance.GetCommonFile("settings.ini");
            Assert.StartsWith(Path.Combine(root, "config", ".GraphoGame"), file.FullName);
            // The first run writes the defaults.
            Assert.True(file.Exists);
            Assert.Equal(LocalSettingsManager.DefaultMusicVolume, settings.MusicVolume);

            settings.MusicVolume = 0.25f;
            settings.EffectsVolume = 1.7f;
            settings.updateChannel = UpdateChannel.beta;

            // Dropping the cached instance forces the next Instance to read settings.ini back from
            // disk. This proves the three values were written to the file and not only held in
            // memory.
            SetStatic(typeof(LocalSettingsManager), "instance", null);
            LocalSettingsManager again = LocalSettingsManager.Instance;
            Assert.Equal(0.25f, again.MusicVolume);
            // Writes are clamped to 0..1.
            Assert.Equal(1f, again.EffectsVolume);
            Assert.Equal(UpdateChannel.beta, again.updateChannel);
            Assert.True(again.MusicEnabled);
            // MusicEnabled follows the volume: a volume of zero reads as disabled.
            again.MusicVolume = 0f;
            Assert.False(again.MusicEnabled);
        }

        [Fact]
        public void DevSettingsAreReadFromTheDataFolderWithDefaultsForMissingKeys()
        {
            Directory.CreateDirectory(Application.dataPath);
            // The ini holds a semicolon comment line and only two keys. The asserts check that
            // those two keys are read and that the keys left out fall back to their defaults.
            File.WriteAllText(Path.Combine(Application.dataPath, "dev_settings.ini"),
                "; developer's machine\n[DevSettings]\ncheckUpdates = true\ndevName = Aino\n");

            var dev = new DevSettingsManager();

            Assert.True(dev.CheckUpdates());
            Assert.Equal("Aino", dev.DevName());
            Assert.False(dev.TestNotices());
            Assert.Equal("C:/unity_builds/", dev.GetBuildPath());
        }

        [Theory]
        [InlineData(FileFlags.None)]
        [InlineData(FileFlags.Compression)]
        [InlineData(FileFlags.Encryption)]
        [InlineData(FileFlags.CompressionAndEncryption)]
        public void FilesWrittenWithFlagsReadBackTheSame(FileFlags flags)
        {
            // The phrase has 19 characters, so 50 repeats give 950 bytes. The repetition lets the
            // compression flags actually shrink the data.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("lukeminen on kivaa ", 50)));
            FileInfo file = DataStorage.Instance.GetPlayerFile(7, "progress.dat");

            FileOperations.WriteBinaryFileAuto(data, file, flags);

            byte[] raw = File.ReadAllBytes(file.FullName);
            // The first byte of the file records the flags. With FileFlags.None the rest is the
            // data unchanged; with any other flag the stored bytes differ from it.
            Assert.Equal((byte)flags, raw[0]);
            Assert.Equal(flags == FileFlags.None, raw.Skip(1).SequenceEqual(data));
            Assert.Equal(data, FileOperations.ReadBinaryFileBytesAuto(file));
            // No .tmp file may remain next to the file once the write is done.
            Assert.False(File.Exists(file.FullName + ".tmp"));
        }

        [Fact]
        public void WritingEmptyOrAllZeroDataIsRefused()
        {
            FileInfo file = new FileInfo(Path.Combine(root, "zeros.dat"));
            // An empty array is refused with an IOException.
            Assert.Throws<IOException>(() => FileOperations.WriteBinaryFileRaw(file, new byte[0]));
            LaunchConfig.Instance = new LaunchConfig(GameID.Ekapeli_Alku);
            // Assert.Throws matches the exact type, so this passes only when a plain Exception,
            // not a subclass, is thrown for sixteen zero bytes under the Ekapeli_Alku launch
            // config. Neither refused write may leave the file behind.
            Assert.Throws<Exception>(() => FileOperations.WriteBinaryFileRaw(file, new byte[16]));
            Assert.False(file.Exists);
        }

        [Fact]
        public void DiskFullCallsTheListenerAndOtherErrorsPassThrough()
        {
            // Writing 1 << 16 = 65536 bytes to /dev/full fails with the operating system's
            // no-space error. That gives a real disk-full IOException to classify.
            IOException diskFull = Assert.ThrowsAny<IOException>(() => File.WriteAllBytes("/dev/full", new byte[1 << 16]));
            int calls = 0;
            DefaultDelegate listener = () => calls++;
            FileOperations.DiskFullListener += listener;
            try
            {
                // A disk-full error is wrapped in DiskFullException, which keeps the original as
                // InnerException, and the listener is called exactly once.
                DiskFullException thrown = Assert.Throws<DiskFullException>(() => FileOperations.CheckDiskFullException(diskFull));
                Assert.Equal(1, calls);
                Assert.Same(diskFull, thrown.InnerException);

                var other = new IOException("Sharing violation");
                // Any other IOException is rethrown as the very same instance and does not reach
                // the listener, so calls stays at 1.
                Assert.Same(other, Assert.Throws<IOException>(() => FileOperations.CheckDiskFullException(other)));
                Assert.Equal(1, calls);
            }
            finally
            {
                // The listener sits on a static event, so it is removed even when an assert fails.
                // Otherwise later tests would keep counting into this closure.
                FileOperations.DiskFullListener -= listener;
            }
        }

        // ---- zip, gzip, encryption ----

        [Fact]
        public void ZipFilesAreMadeAndUnpacked()
        {
            string source = Path.Combine(root, "logs");
            // A non-ASCII folder name and file text check that names and UTF-8 content survive the
            // round trip.
            Directory.CreateDirectory(Path.Combine(source, "päivä"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "first");
            File.WriteAllText(Path.Combine(source, "päivä", "b.txt"), "äänne");
            string zip = Path.Combine(root, "logs.zip");

            Assert.True(ZipFileCreator.CreateZip(zip, source));
            string target = Path.Combine(root, "out");
            var extractor = new ZipFileExtractor();
            extractor.ExtractFiles(null, new ExtractInfo(zip, target));

            Assert.Equal("first", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("äänne", File.ReadAllText(Path.Combine(target, "päivä", "b.txt")));

            string other = Path.Combine(root, "kuvat");
            Directory.CreateDirectory(other);
            File.WriteAllText(Path.Combine(other, "c.txt"), "second");
            string both = Path.Combine(root, "both.zip");
            // Two source folders are passed as one string separated by '|'. The extracted tree
            // shows each folder's contents placed at the archive root, so b.txt stays under päivä
            // and c.txt sits beside that folder.
            new ZipFileCreator().CompressFiles(null, new ArchiveInfo { destinationArchivePath = both, sourceFolderPaths = source + "|" + other });
            extractor.ExtractFiles(null, new ExtractInfo(both, Path.Combine(root, "both")));
            Assert.Equal("äänne", File.ReadAllText(Path.Combine(root, "both", "päivä", "b.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(root, "both", "c.txt")));

            FileInfo single = new FileInfo(Path.Combine(root, "one.zip"));
            // Makes a zip holding one entry, viesti.txt, straight from a string, and reads it back
            // by entry name.
            ZipFileCreator.CreateZip(single, "hei maailma", "viesti.txt");
            Assert.Equal("hei maailma", ZipFileExtractor.ReadZipAsString(single, "viesti.txt"));
        }

        [Fact]
        public void GZipCompressesAndUncompresses()
        {
            string text = string.Concat(Enumerable.Repeat("kissa istuu ", 100));
            byte[] packed = GZipTool.CompressGZip(text);
            // 100 repeats of a 12-character phrase make 1200 characters, and the repetition must
            // pack them into fewer than 300 bytes.
            Assert.True(packed.Length < text.Length / 4);
            // 0x1f 0x8b are the two magic bytes that begin every gzip stream.
            Assert.Equal(0x1f, packed[0]);
            Assert.Equal(0x8b, packed[1]);
            Assert.Equal(text, GZipTool.UncompressStringGZip(packed));
        }

        [Fact]
        public void EncryptedDataDecryptsWithTheSameSeedOnly()
        {
            string secret = "player 42: 1200 points";
            string cipher = EncryptionTool.EncryptInsecure(secret, 6325361);
            // The Base64 output is decoded to its raw bytes to check that the plain number does
            // not appear among them.
            Assert.DoesNotContain("1200", Encoding.UTF8.GetString(Convert.FromBase64String(cipher)));
            // A fresh IV each time, so the same text does not give the same cipher.
            Assert.NotEqual(cipher, EncryptionTool.EncryptInsecure(secret, 6325361));
            Assert.Equal(secret, EncryptionTool.DecryptInsecure(cipher, 6325361));

            // A wrong key fails, or (when its padding happens to be valid) gives other bytes.
            string wrongSeed = null;
            // Record.Exception swallows a failed decryption, which leaves wrongSeed null. Either
            // outcome must differ from secret.
            Record.Exception(() => wrongSeed = EncryptionTool.DecryptInsecure(cipher, 1234));
            Assert.NotEqual(secret, wrongSeed);
        }

        // ---- downloads and updates ----

        /// <summary>
        /// A file server on 127.0.0.1 that answers HEAD with the length and GET with the file or,
        /// for a Range request, its rest (206).
        /// </summary>
        private sealed class FileServer : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            private readonly Thread thread;
            public readonly List<string> Requests = new List<string>();
            public readonly string Address;

            public FileServer()
            {
                // Binding to port 0 lets the operating system pick a free port. The probe is then
                // stopped so HttpListener can take that same port on the loopback address.
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Address = "http://127.0.0.1:" + port + "/";
                listener.Prefixes.Add(Address);
                listener.Start();
                // A background thread does not keep the test process alive if Dispose is never
                // reached.
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            public void Add(string path, byte[] data)
            {
                lock (files) files[path] = data;
            }

            private void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // GetContext throws once Dispose closes the listener, and that return ends the
                    // serving thread.
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    string path = context.Request.Url.AbsolutePath.TrimStart('/');
                    string range = context.Request.Headers["Range"];
                    // Each request is logged as method, path and any Range header, for example
                    // "GET content/sounds/a.wav bytes=20-". Tests look for these strings in
                    // Requests.
                    lock (Requests) Requests.Add(context.Request.HttpMethod + " " + path + (range != null ? " " + range : ""));
                    byte[] data;
                    lock (files) files.TryGetValue(path, out data);
                    HttpListenerResponse response = context.Response;
                    if (data == null)
                    {
                        // An unknown path gets 404 with no body.
                        response.StatusCode = 404;
                        response.Close();
                        continue;
                    }
                    int from = 0;
                    if (range != null && range.StartsWith("bytes="))
                    {
                        // Only the start of the range is parsed. For "bytes=20-", from becomes 20,
                        // and the file's rest from that offset goes out with status 206.
                        from = int.Parse(range.Substring(6).Split('-')[0]);
                        response.StatusCode = 206;
                    }
                    response.ContentLength64 = data.Length - from;
                    // A HEAD request gets the same length header but no body.
                    if (context.Request.HttpMethod != "HEAD")
                    {
                        response.OutputStream.Write(data, from, data.Length - from);
                    }
                    response.Close();
                }
            }

            public void Dispose()
            {
                listener.Close();
            }
        }

        private static string Md5(byte[] data)
        {
            // Expected checksums come from the library's own file MD5 routine, computed over a
            // temporary copy of the bytes.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            string hash = EncryptionTool.CalculateFileMD5Hash(new FileInfo(path));
            File.Delete(path);
            return hash;
        }

        /// <summary>
        /// Builds a mono 16-bit PCM WAV: a 44-byte header followed by the samples in little-endian
        /// order. For 4 samples the data chunk is 8 bytes, so the RIFF size field is 36 + 8 = 44.
        /// </summary>
        private static byte[] Wave(short[] samples, int frequency)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + samples.Length * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // The fmt chunk is 16 bytes: format 1 (PCM), 1 channel, the sample rate, a byte rate
            // of rate * 2, a block align of 2 and 16 bits per sample.
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(frequency);
            w.Write(frequency * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(samples.Length * 2);
            foreach (short s in samples)
                w.Write(s);
            return ms.ToArray();
        }

        [Fact]
        public void ContentIsUpdatedFromAFileListDownloadedFromTheServer()
        {
            byte[] words = Encoding.UTF8.GetBytes("kala\nkana\nkoira\n");
            byte[] sound = Wave(new short[] { 0, 16384, -16384, 32767 }, 22050);
            using (var server = new FileServer())
            {
                server.Add("content/words.txt", words);
                server.Add("content/sounds/a.wav", sound);
                var list = new FileList();
                list.Add(new FileListEntry(server.Address + "content/words.txt", words.Length, Md5(words)));
                list.Add(new FileListEntry(server.Address + "content/sounds/a.wav", sound.Length, Md5(sound)));
                string externalRes = Path.Combine(root, "ExternalRes");
                // A broken earlier download of the sound is resumed from where it stopped.
                Directory.CreateDirectory(Path.Combine(externalRes, "sounds"));
                // Only the first 20 bytes of the sound are put in place, as a partial earlier
                // download that the downloader has to resume.
                File.WriteAllBytes(Path.Combine(externalRes, "sounds", "a.wav"), sound.Take(20).ToArray());

                // Each target path strips the server address and the content/ prefix from the URL.
                // So .../content/sounds/a.wav lands at ExternalRes/sounds/a.wav.
                var downloads = list.Select(e => new FileDownload(Path.Combine(externalRes, e.fileURI.Substring(server.Address.Length + "content/".Length)), e)).ToArray();
                var progress = new List<long>();
                FileInfo[] got = new FileDownloader().DownloadFiles((done, total) => progress.Add(total), downloads);

                Assert.Equal(2, got.Length);
                Assert.Equal(words, File.ReadAllBytes(got[0].FullName));
                Assert.Equal(sound, File.ReadAllBytes(got[1].FullName));
                // The resume shows up as a Range request that starts at the 20 bytes already on
                // disk.
                Assert.Contains("GET content/sounds/a.wav bytes=20-", server.Requests);
                // Every progress report carries the sum of both files' sizes as its total.
                Assert.All(progress, total => Assert.Equal(words.Length + sound.Length, total));

                // The loader singleton was cleared in the constructor, so this instance is built
                // now, and it serves the files just downloaded under root/ExternalRes.
                ExternalResourceLoader loader = ExternalResourceLoader.instance;
                Assert.True(loader.ContainsResource("sounds/a.wav"));
                Assert.Equal("kala\nkana\nkoira\n", loader.LoadTextBlocking("words.txt"));
                AudioClip clip = loader.LoadAudioBlocking("sounds/a.wav");
                Assert.Equal(4, clip.samples);
                Assert.Equal(22050, clip.frequency);
                var data = new float[4];
                clip.GetData(data, 0);
                // The 16-bit samples are scaled by 1/32768, so 16384 reads as 0.5 and 32767 as
                // just under 1.
                Assert.Equal(new[] { 0f, 0.5f, -0.5f, 32767f / 32768f }, data);
            }
        }

        [Fact]
        public void ADownloadThatDoesNotMatchItsChecksumIsRefused()
        {
            byte[] words = Encoding.UTF8.GetBytes("kala\n");
            using (var server = new FileServer())
            {
                server.Add("words.txt", words);
                string target = Path.Combine(root, "words.txt");
                // The size is right, but the checksum belongs to other content.
                var wrong = new FileDownload(server.Address + "words.txt", target, words.Length, Md5(Encoding.UTF8.GetBytes("kana\n")));
                var ex = Assert.Throws<Exception>(() => new FileDownloader().DownloadFile(null, wrong));
                Assert.Contains("Failed to download", ex.Message);
                // A refused download leaves no file at its target.
                Assert.False(File.Exists(target));

                // A length one byte too large also fails, even though no checksum is given.
                var wrongSize = new FileDownload(server.Address + "words.txt", target, words.Length + 1, null);
                Assert.Throws<Exception>(() => new FileDownloader().DownloadFile(null, wrongSize));
            }
        }

        [Fact]
        public void AsyncDownloaderFetchesEveryFileAndReportsOnTheMainThread()
        {
            // Game exists before Loom.Initialize runs, and Loom is set up before any download
            // starts.
            StartGame();
            Loom.Initialize();
            using (var server = new FileServer())
            {
                var downloads = new List<FileDownload>();
                for (int i = 0; i < 6; i++)
                {
                    byte[] data = Encoding.UTF8.GetBytes("tiedosto " + i);
                    server.Add("f" + i, data);
                    downloads.Add(new FileDownload(server.Address + "f" + i, Path.Combine(root, "dl", "f" + i), data.Length, Md5(data)));
                }
                int updates = 0;
                bool? result = null;
                int downloaded = -1, total = -1, thread = -1;
                // The per-file callback may run off the test thread, so its counter is raised with
                // Interlocked.
                var downloader = new AsyncFileDownloader(AsyncFileDownloader.ErrorType.FAIL, ok => Interlocked.Increment(ref updates));
                downloader.DownloadFilesAsync(null, downloads, (ok, d, t) =>
                {
                    result = ok;
                    downloaded = d;
                    total = t;
                    // The final callback records its thread id, so the test can check it ran on
                    // the test thread, where the frames are stepped.
                    thread = Thread.CurrentThread.ManagedThreadId;
                });

                // StepUntil steps frames so callbacks posted to the main thread get to run, and
                // gives up after ten seconds.
                Assert.True(StepUntil(() => result != null));
                Assert.True(result.Value);
                Assert.Equal(6, downloaded);
                Assert.Equal(6, total);
                Assert.Equal(6, updates);
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, thread);
                Assert.Equal("tiedosto 3", File.ReadAllText(Path.Combine(root, "dl", "f3")));
            }
        }

        [Fact]
        public void AFileListWhoseSignatureDoesNotVerifyIsRefused()
        {
            FileInfo listFile = new FileInfo(Path.Combine(root, "files.txt"));
            // The first line stands as the signature and the second as one url|size|md5 entry. The
            // signature does not verify for this content.
            File.WriteAllText(listFile.FullName, "c2lnbmF0dXJl\nhttp://127.0.0.1/a.txt|5|abc\n");
            var list = new FileList();
            var ex = Assert.Throws<IOException>(() => list.Load(listFile));
            Assert.Contains("signature", ex.Message);
            // The entries were read before the check.
            Assert.Equal("http://127.0.0.1/a.txt|5|abc", list.ToString());
        }

        // ---- sound ----

        private static AudioClip Tone(string name, int samples, int channels, int frequency, float value)
        {
            // The clip is not streamed. SetData takes samples * channels values, because the
            // channels are interleaved.
            AudioClip clip = AudioClip.Create(name, samples, channels, frequency, false);
            clip.SetData(Enumerable.Repeat(value, samples * channels).ToArray(), 0);
            return clip;
        }

        [Fact]
        public void SoundsPlayThroughTheSoundEngineAndQueueInTurn()
        {
            StartGame();
            SoundEngine engine = SoundEngine.Instance;
            Engine.Step();
            AudioClip a = Tone("a", 4410, 1, 44100, 0.1f);
            AudioClip b = Tone("b", 4410, 1, 44100, 0.2f);

            PlayingSound playing = engine.Play(a, 0.5f);
            Assert.True(engine.IsPlaying());
            // The engine's child AudioSource playing clip a shows the volume given to Play.
            AudioSource source = engine.GetComponentsInChildren<AudioSource>().First(s => s.clip == a);
            Assert.True(source.isPlaying);
            Assert.Equal(0.5f, source.volume);

            var played = new List<string>();
            // The sound is queued while a still plays. The callback receives the queued sound once
            // its turn comes.
            engine.QueueSound(b, queued => played.Add(queued.clip.name));
            Assert.Equal(1, engine.GetQueueLength());
            // Clip a lasts 4410 / 44100 = 0.1 s, so b's turn must come within 120 frames.
            Assert.True(Engine.RunUntil(() => played.Count == 1, 120));
            Assert.Equal("b", played[0]);
            Assert.True(engine.IsQueueEmpty());

            engine.StopAllSounds();
            Assert.False(engine.IsPlaying());
        }

        [Fact]
        public void PausingTheGamePausesTheSounds()
        {
            StartGame();
            SoundEngine engine = SoundEngine.Instance;
            Engine.Step();
            // A one-second clip (44100 samples at 44100 Hz) is still playing when the pause comes.
            engine.Play(Tone("long", 44100, 1, 44100, 0.1f));
            AudioSource source = engine.GetComponentsInChildren<AudioSource>().First(s => s.clip != null && s.clip.name == "long");

            // Pausing goes through the static Game, which here is the TestGame created above.
            Game.SetPaused(true, PauseCause.manual);
            Assert.False(source.isPlaying);
            Game.SetPaused(false, PauseCause.manual);
            Assert.True(source.isPlaying);
        }

        [Fact]
        public void MusicOfTheSceneStartsAndStopsWithTheMusicSetting()
        {
            StartGame();
            var set = new GameObject("Music").AddComponent<MusicSet>();
            set.music = new[] { Tone("theme", 44100, 2, 44100, 0.3f) };
            // The engine as its prefab "music/MusicEngine" makes it (the stand-in's prefab form
            // cannot name a mixer group, so the group is set here).
            MusicEngine music = new GameObject("MusicEngine").AddComponent<MusicEngine>();
            // The hand-built engine is wired as its prefab would be: the mixer group, then the
            // private instance and settings fields set through reflection, then the volume loaded
            // before the first frame.
            music.audioMixer = Resources.Load<UnityEngine.Audio.AudioMixer>("DefaultAudioMixer").FindMatchingGroups("Music")[0];
            SetStatic(typeof(MusicEngine), "instance", music);
            typeof(MusicEngine).GetField("settings", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(music, LocalSettingsManager.Instance);
            music.LoadMusicVolume();
            Engine.Step();

            // The scene change plays the MusicSet's clip looped on a single AudioSource.
            music.SceneChanged("Main");
            AudioSource channel = music.GetComponents<AudioSource>().Single();
            Assert.Equal("theme", channel.clip.name);
            Assert.True(channel.isPlaying);
            Assert.True(channel.loop);
            // The same music goes on over a scene change.
            music.SceneChanged("Main");
            // Changing to the same scene again adds no second AudioSource.
            Assert.Single(music.GetComponents<AudioSource>());

            LocalSettingsManager.Instance.MusicVolume = 0f;
            // After the volume drops to zero, toggling the music stops the channel.
            music.MusicToggled();
            Assert.False(channel.isPlaying);
        }

        [Fact]
        public void ClipPartsAreJoinedWithSilenceBetween()
        {
            AudioClip joined = AssembleAudioClip.AssembleAudioClipFromParts(
                new[] { Tone("k", 3, 1, 10, 0.5f), Tone("a", 2, 1, 10, -0.5f) }, 0.2f);

            Assert.Equal("k-a", joined.name);
            // 3 samples, then 0.2 s of silence at 10 Hz, which is 2 samples, then 2 more: 3 + 2 +
            // 2 = 7. The parts' names are joined with '-'.
            Assert.Equal(7, joined.samples);
            var data = new float[7];
            joined.GetData(data, 0);
            Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0f, 0f, -0.5f, -0.5f }, data);
            // Stereo parts join by frames, not interleaved values.
            Assert.Equal(1500, AssembleAudioClip.AssembleAudioClipFromParts(
                new[] { Tone("l", 1000, 2, 10, 0f), Tone("r", 500, 2, 10, 0f) }, 0f).samples);

            // Parts with different channel counts are refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => AssembleAudioClip.AssembleAudioClipFromParts(
                new[] { Tone("m", 3, 1, 10, 0f), Tone("s", 3, 2, 10, 0f) }, 0f));
            // An empty array of parts throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => AssembleAudioClip.AssembleAudioClipFromParts(new AudioClip[0], 0f));
        }
    }
}
