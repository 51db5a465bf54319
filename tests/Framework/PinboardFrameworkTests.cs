/*
 * Checks ink gesture rules, the recent-file list and the XML file that stores it, and setting the
 * current folder from a file path. Each test instance creates its own temp folder, named with a
 * GUID, and deletes it with all its contents on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Performance;
using InputFramework.MultiUserControls.Utilities.InkAnalyzer;
using Xunit;

namespace Tests.Framework
{
    /// <summary>
    /// The rules of the framework parts Pinboard added: ink gestures, recent files, the current
    /// folder and the performance log.
    /// </summary>
    public class PinboardFrameworkTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives the GUID without dashes; a new folder per instance keeps tests from
        /// sharing files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "pinboard-framework-" + Guid.NewGuid().ToString("N"));

        public PinboardFrameworkTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void AZigZagIsAScratchOutButAHookIsNot()
        {
            // The zigzag swings x between about 0 and 50 while y rises slowly; the hook starts the
            // same way but ends with a long drop down to y 40.
            var zigZag = new List<Point> { new Point(0, 0), new Point(50, 5), new Point(2, 10), new Point(48, 15), new Point(0, 20), new Point(50, 25) };
            var hook = new List<Point> { new Point(0, 0), new Point(50, 5), new Point(2, 10), new Point(1, 40) };

            Assert.True(InkGestureRules.IsScratchoutGesture(zigZag));
            Assert.False(InkGestureRules.IsScratchoutGesture(hook));
        }

        [Fact]
        public void OnlyAStraightTallStrokeIsAVerticalLine()
        {
            // The line's x only alternates between 1 and 1.5 over a height of 100; the wave's x
            // alternates between 0 and 25.
            var line = Enumerable.Range(0, 11).Select(i => new Point(1 + (i % 2) * 0.5, i * 10)).ToList();
            var wave = Enumerable.Range(0, 11).Select(i => new Point((i % 2) * 25, i * 10)).ToList();

            Assert.True(InkGestureRules.IsVerticalLine(line));
            Assert.False(InkGestureRules.IsVerticalLine(wave));
        }

        [Fact]
        public void ARecentFileMovesToTheTopOnceAndTheListIsKept()
        {
            string storage = Path.Combine(_folder, "RecentFiles.xml");
            var files = new FavoriteFiles(storage);
            files.AddRecentFile(Path.Combine(_folder, "a.flow"));
            files.AddRecentFile(Path.Combine(_folder, "b.flow"));
            // A.flow differs from a.flow only in case; the reread list below has two entries with
            // "Board A" first, so this entry took the place of a.flow.
            files.AddRecentFile(Path.Combine(_folder, "A.flow"), "Board A");

            // A second instance over the same storage file reads back what the first one saved.
            var reread = new FavoriteFiles(storage);

            // Without an explicit title the entry shows the file name without extension, as "b"
            // shows.
            Assert.Equal(new[] { "Board A", "b" }, reread.RecentFiles.Select(f => f.Title));
            Assert.Equal(2, reread.RecentFiles.Count);
        }

        [Fact]
        public void TheRecentFilesKeepOnlyTheNewest()
        {
            var files = new FavoriteFiles(Path.Combine(_folder, "RecentFiles.xml"));
            // The <= runs MaxRecentFiles + 1 adds, one more than the list keeps, so the oldest
            // entry "0" drops out.
            for (int i = 0; i <= FavoriteFiles.MaxRecentFiles; i++)
            {
                files.AddRecentFile(Path.Combine(_folder, i + ".flow"));
            }

            Assert.Equal(FavoriteFiles.MaxRecentFiles, files.RecentFiles.Count);
            Assert.Equal(FavoriteFiles.MaxRecentFiles.ToString(), files.RecentFiles.First().Title);
            Assert.DoesNotContain(files.RecentFiles, f => f.Title == "0");
        }

        [Fact]
        public void TheFolderOfALocalFileBecomesCurrentButADocumentUrlDoesNot()
        {
            string file = Path.Combine(_folder, "board.flow");

            // The file itself need not exist; its folder becomes the current folder.
            Assert.True(FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile(file));
            // A document URL returns false, and the check below shows it left the current folder
            // unchanged.
            Assert.False(FavoriteFolders.Instance.TrySetCurrentFolderFromPathToFile("flow://docs.example/123456789"));
            Assert.Equal(_folder, FavoriteFolders.Instance.CurrentFolder.GetValidPathOrDefault());
        }
    }
}
