/*
 * A list-backed ModelCollection that exposes count, index access and enumeration over its items.
 */
namespace ZalraVo.Common.ModelLayer
{
    using System.Collections;
    using System.Collections.Generic;


    public class ModelList<M> : ModelCollection<M>, IEnumerable<M> where M : ModelPart
    {
        protected List<M> innerList;

        public ModelList() { }

        public ModelList(IEnumerable<M> initialCollection) : base(initialCollection) { }

        /// <summary>
        /// Runs from the base constructor, ahead of this class's own constructor, so innerList
        /// exists when the initial items are added.
        /// </summary>
        protected override void InitializeCollection()
        {
            innerList = new List<M>();
        }

        protected override void AddToCollection(M item)
        {
            innerList.Add(item);
        }

        protected override void RemoveFromCollection(M item)
        {
            innerList.Remove(item);
        }

        public int Count { get { return innerList.Count; } }

        /// <summary>
        /// A commit or rollback that removes an item while this enumerator is in use changes
        /// innerList, and List&lt;T&gt; then throws on the next MoveNext.
        /// </summary>
        public IEnumerator<M> GetEnumerator()
        {
            return innerList.GetEnumerator();
        }

        public M this[int index] { get { return innerList[index]; } set { innerList[index] = value; } }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return innerList.GetEnumerator();
        }
    }

}
