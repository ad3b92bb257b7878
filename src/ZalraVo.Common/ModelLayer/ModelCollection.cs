/*
 * Base for collections of model parts that drop an item by themselves when it raises
 * RemovedFromModel; derived classes supply the storage through the three abstract methods.
 */
namespace ZalraVo.Common.ModelLayer
{
    using System.Collections.Generic;

    public abstract class ModelCollection<E> where E : ModelPart
    {
        /// <summary>
        /// InitializeCollection runs from the base constructor, before any derived constructor
        /// body, so storage must be created there: the initial items are added right after.
        /// </summary>
        public ModelCollection()
        {
            InitializeCollection();
        }

        public ModelCollection(IEnumerable<E> initialCollection)
        {
            InitializeCollection();

            if(initialCollection != null)
            {
                foreach (var itm in initialCollection)
                    InnerAdd(itm);
            }
        }

        public void Add(E item)
        {
            InnerAdd(item);
        }

        private void InnerAdd(E item)
        {
            item.RemovedFromModel += item_RemovedFromModel;
            item.OnAddToModel();
            AddToCollection(item);
        }

        private void item_RemovedFromModel(ModelPart obj)
        {
            obj.RemovedFromModel -= item_RemovedFromModel;
            var itm = (E)obj;
            RemoveFromCollection(itm);
        }

        protected abstract void InitializeCollection();

        protected abstract void AddToCollection(E item);

        protected abstract void RemoveFromCollection(E item);
    }
}
