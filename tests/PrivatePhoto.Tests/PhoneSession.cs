/*
 * Test harness that builds one simulated phone for each instance, rooted in a new temporary folder
 * that holds a store and a copy of the sample Pictures library shipped next to the test assembly.
 * The phone gets a callback that takes the next queued answer, or null when the queue is empty,
 * and a logger that adds to Log. Tests therefore queue answers before the tap that needs one, then
 * inspect Log and Screen. Settings reads the static ApplicationSettings rather than anything tied
 * to the session, and the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivatePhoto.Tests
{
    // One phone with its own store and a copy of the sample picture library; answers are queued.
    public sealed class PhoneSession : IDisposable
    {
        public const string Password = "123456";
        /// <summary>
        /// Each instance gets its own unique temp folder, and Dispose deletes it with everything
        /// inside.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory("privatephoto").FullName;
        public readonly Queue<string> Answers = new Queue<string>();
        public readonly List<string> Log = new List<string>();
        public readonly Phone Phone;

        public PhoneSession()
        {
            // Copies every file under the output Pictures folder into this session's pictures
            // folder and keeps the subfolder paths.
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Pictures"), "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(Pictures, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Pictures"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            Phone = new Phone(Store, Pictures, () => Answers.Count > 0 ? Answers.Dequeue() : null, Log.Add);
        }

        public string Store => Path.Combine(root, "store");
        public string Pictures => Path.Combine(root, "pictures");
        public string Album(string name) => Path.Combine(Store, "LocalMediaLibrary", name);
        public App App => (App)Phone.App;
        public string Screen => Phone.Screen();
        public IsolatedStorageSettings Settings => IsolatedStorageSettings.ApplicationSettings;

        public PhoneSession Launch()
        {
            // Log is cleared on each launch, so after Unlocked only the entries of its last launch
            // remain.
            Log.Clear();
            Phone.Launch();
            return this;
        }

        public void Run(params string[] commands)
        {
            foreach (string command in commands) Phone.Run(command);
        }

        public void Dial(string digits)
        {
            // Each character becomes a separate tap command on the key with that label.
            foreach (char digit in digits) Phone.Run("tap " + digit);
        }

        // First launch sets the password; a second launch unlocks onto the albums list.
        public PhoneSession Unlocked()
        {
            // Expects an empty store: the first launch sets the password and confirms it, and a
            // second launch unlocks onto the albums list.
            Launch();
            Dial(Password);
            // Queued before the confirming digits so the box they raise is answered ok.
            Answers.Enqueue("ok");
            Dial(Password);
            Launch();
            Dial(Password);
            return this;
        }

        // An album in the store with copies of a sample picture, each with its thumbnail.
        public void AddAlbum(string name, int pictures)
        {
            // Thumb is created even for zero pictures, so an empty album still has the folder.
            Directory.CreateDirectory(Path.Combine(Album(name), "Thumb"));
            string sample = Path.Combine(Pictures, "Camera Roll", "WP_0001.jpg");
            // Pictures are named 1.jpg, 2.jpg and so on, and a count of 0 gives an empty range
            // with no files.
            foreach (int i in Enumerable.Range(1, pictures))
            {
                File.Copy(sample, Path.Combine(Album(name), i + ".jpg"));
                File.Copy(sample, Path.Combine(Album(name), "Thumb", i + ".jpg"));
            }
        }

        /// <summary>
        /// Only file names are returned, so the lists from two folders can be compared directly.
        /// </summary>
        public static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();

        public void Dispose() => Directory.Delete(root, true);
    }
}
