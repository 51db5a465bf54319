using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Ink;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Ink.InkRecognition
{
    /// <summary>
    /// Handwriting to text through Windows' ink analysis (IAWinFX, the InkAnalyzer of the Tablet PC
    /// components). It is looked for at run time: where it is not installed, no recognizer is
    /// available and strokes give no text (null).
    /// </summary>
    public static class InkRecognitionExtensions
    {
        private const string InkAnalysisAssembly = "IAWinFX, Version=3.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35";

        private static readonly Lazy<Type> _inkAnalyzerType = new Lazy<Type>(FindInkAnalyzer);

        /// <summary>
        /// Whether handwriting can be recognized on this machine.
        /// </summary>
        public static bool RecognizerAvailable()
        {
            return _inkAnalyzerType.Value != null;
        }

        /// <summary>
        /// The text written by the strokes as the transform places them; null without a
        /// recognizer or without strokes.
        /// </summary>
        public static Task<string> ToTextAsync(this ObservableStrokeCollection strokes, Transform transform)
        {
            if (strokes == null || strokes.Count == 0)
            {
                return Task.FromResult<string>(null);
            }

            if (!RecognizerAvailable())
            {
                Trace.TraceWarning("No handwriting recognizer (Windows ink analysis) on this machine: the ink gives no text.");
                return Task.FromResult<string>(null);
            }

            StrokeCollection copy = strokes.InnerStrokeCollection.Clone();
            if (transform != null)
            {
                copy.Transform(transform.Value, false);
            }

            return Task.Run(() => Recognize(copy));
        }

        /// <summary>
        /// The height of one line of the handwriting: strokes whose vertical extents overlap form
        /// a line, and the result is the mean height of the lines (0 without strokes).
        /// </summary>
        public static double GetLineHeight(this ObservableStrokeCollection strokes)
        {
            var lines = new List<Rect>();
            foreach (Rect bounds in strokes.Select(s => s.GetBounds()).Where(b => !b.IsEmpty).OrderBy(b => b.Top))
            {
                int last = lines.Count - 1;
                if (last >= 0 && bounds.Top <= lines[last].Bottom)
                {
                    lines[last] = Rect.Union(lines[last], bounds);
                }
                else
                {
                    lines.Add(bounds);
                }
            }
            return lines.Count == 0 ? 0 : lines.Average(l => l.Height);
        }

        private static string Recognize(StrokeCollection strokes)
        {
            object analyzer = Activator.CreateInstance(_inkAnalyzerType.Value);
            try
            {
                _inkAnalyzerType.Value.GetMethod("AddStrokes", new[] { typeof(StrokeCollection) }).Invoke(analyzer, new object[] { strokes });
                _inkAnalyzerType.Value.GetMethod("Analyze", Type.EmptyTypes).Invoke(analyzer, null);
                return (string)_inkAnalyzerType.Value.GetMethod("GetRecognizedString", Type.EmptyTypes).Invoke(analyzer, null);
            }
            finally
            {
                (analyzer as IDisposable)?.Dispose();
            }
        }

        private static Type FindInkAnalyzer()
        {
            try
            {
                return Assembly.Load(InkAnalysisAssembly).GetType("System.Windows.Ink.InkAnalyzer", false);
            }
            catch (Exception e) when (e is System.IO.IOException || e is BadImageFormatException)
            {
                Trace.TraceInformation("Ink recognition: no ink analysis installed (" + e.Message + ")");
                return null;
            }
        }
    }
}
