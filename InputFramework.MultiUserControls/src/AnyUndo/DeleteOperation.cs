namespace InputFramework.MultiUserControls.AnyUndo
{
    /// <summary>
    /// Removes the item at Index from a list; its inverse is an InsertOperation at the same index.
    /// </summary>
    public abstract class DeleteOperation : Operation
    {
        protected DeleteOperation(object owner, int index) : base(owner)
        {
            this.Index = index;
            this.OriginalIndex = index;
        }

        /// <summary>
        /// Where the item was; Execute may correct it to the position the item has when removed.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The index the operation was recorded with.
        /// </summary>
        public int OriginalIndex { get; set; }

        public override string ToString()
        {
            return base.ToString() + " Delete";
        }
    }
}
