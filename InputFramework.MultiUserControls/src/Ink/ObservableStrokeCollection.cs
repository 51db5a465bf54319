using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using InputFramework.MultiUserControls.Utilities.QuadTree;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// The strokes of an ink canvas or a document page. The strokes live in a WPF
    /// StrokeCollection (InnerStrokeCollection, for renderers and ISF); every add or remove, also
    /// one made on the inner collection, is reported once per stroke through CollectionChanged and
    /// kept in a quad tree for spatial look-ups.
    /// </summary>
    public class ObservableStrokeCollection : ICollection<Stroke>, INotifyCollectionChanged
    {
        private static readonly Size QuadTreeMinLeafSize = new Size(50, 50);
        private const int QuadTreeMaxObjectsPerLeaf = 16;

        public ObservableStrokeCollection()
        {
            this.InnerStrokeCollection = new StrokeCollection();
            this.QuadTree = new QuadTree<Stroke>(QuadTreeMinLeafSize, QuadTreeMaxObjectsPerLeaf);
            this.InnerStrokeCollection.StrokesChanged += this.OnInnerStrokesChanged;
        }

        public ObservableStrokeCollection(IEnumerable<Stroke> strokes)
            : this()
        {
            this.InnerStrokeCollection.Add(new StrokeCollection(strokes));
        }

        /// <summary>
        /// A collection of WPF strokes (e.g. read from the clipboard); a stroke that is no framework
        /// stroke is taken in as a framework stroke with the same points and attributes.
        /// </summary>
        public ObservableStrokeCollection(IEnumerable<System.Windows.Ink.Stroke> strokes)
            : this(strokes.Select(stroke => stroke as Stroke ?? new Stroke(stroke.StylusPoints, stroke.DrawingAttributes)))
        {
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public StrokeCollection InnerStrokeCollection { get; }

        /// <summary>
        /// Every framework stroke of the collection, indexed by its bounds.
        /// </summary>
        public QuadTree<Stroke> QuadTree { get; }

        public int Count => this.InnerStrokeCollection.Count;

        public bool IsReadOnly => false;

        public Stroke this[int index] => (Stroke)this.InnerStrokeCollection[index];

        public void Add(Stroke stroke)
        {
            this.InnerStrokeCollection.Add(stroke);
        }

        /// <summary>
        /// Adds all strokes of the other collection (the strokes themselves, not copies).
        /// </summary>
        public void Add(ObservableStrokeCollection strokes)
        {
            this.InnerStrokeCollection.Add(new StrokeCollection(strokes.ToList()));
        }

        /// <summary>
        /// Adds the WPF strokes: framework strokes themselves, any other stroke as a framework
        /// stroke with its points and attributes.
        /// </summary>
        public void Add(IEnumerable<System.Windows.Ink.Stroke> strokes)
        {
            this.InnerStrokeCollection.Add(new StrokeCollection(strokes.Select(s => s as Stroke ?? new Stroke(s.StylusPoints, s.DrawingAttributes))));
        }

        public bool Remove(Stroke stroke)
        {
            if (!this.InnerStrokeCollection.Contains(stroke))
            {
                return false;
            }

            this.InnerStrokeCollection.Remove(stroke);
            return true;
        }

        public void Clear()
        {
            this.InnerStrokeCollection.Clear();
        }

        public bool Contains(Stroke stroke)
        {
            return this.InnerStrokeCollection.Contains(stroke);
        }

        public void CopyTo(Stroke[] array, int arrayIndex)
        {
            this.ToList().CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// A deep copy: each stroke is cloned (keeping its Id).
        /// </summary>
        public ObservableStrokeCollection Clone()
        {
            return new ObservableStrokeCollection(this.Select(s => (Stroke)s.Clone()));
        }

        public void Transform(Matrix transformMatrix, bool applyToStylusTip)
        {
            this.InnerStrokeCollection.Transform(transformMatrix, applyToStylusTip);
        }

        public Rect GetBounds()
        {
            return this.InnerStrokeCollection.GetBounds();
        }

        public IEnumerator<Stroke> GetEnumerator()
        {
            return this.InnerStrokeCollection.OfType<Stroke>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private void OnInnerStrokesChanged(object sender, StrokeCollectionChangedEventArgs e)
        {
            foreach (Stroke removed in e.Removed.OfType<Stroke>())
            {
                this.QuadTree.Remove(removed);
                this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
            }

            foreach (Stroke added in e.Added.OfType<Stroke>())
            {
                this.QuadTree.Insert(added);
                this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
            }
        }
    }
}
