/*
 * Generic interface whose members all have empty default bodies, so an implementer overrides only
 * the data-set notifications it needs and calls to the rest do nothing.
 */
using System.Collections.Generic;

namespace BrilaNor.XNative.Droid.Fragments
{
    public interface IUpdateRecyclerViewAdapter<T>
    {
        public void DataSetChanged(List<T> viewModels)
        {
        }

        public void ItemInDataSetChanged(T newViewModel)
        {
        }

        public void RemoveFromDataSet(T vm)
        {
        }

        public void ItemInDataSetUpdated(T vm)
        {
        }

        public void ItemInserted(int index, T vm)
        {
        }

        public void ItemDeleted(T item)
        {
        }
    }
}
