namespace InputFramework.MultiUserControls.AnyUndo
{
    /// <summary>
    /// Inserts an item into a list at Index; its inverse is a DeleteOperation at the same index.
    /// </summary>
    public abstract class InsertOperation : Operation
    {
        protected InsertOperation(object owner, int index) : base(owner)
        {
            this.Index = index;
            this.OriginalIndex = index;
        }

        /// <summary>
        /// Where the item goes; Execute may correct it to the position it really takes.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The index the operation was recorded with.
        /// </summary>
        public int OriginalIndex { get; set; }

        public override string ToString()
        {
            return base.ToString() + " Insert";
        }
    }
}
