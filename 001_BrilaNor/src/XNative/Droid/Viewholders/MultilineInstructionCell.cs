/*
 * Recycler cell whose inflated layout root is itself the instruction TextView.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace BrilaNor.XNative.Droid.Viewholders
{
    public class MultilineInstructionCell : RecyclerView.ViewHolder
    {
        public readonly TextView Instruction;

        private const int LayoutId = Resource.Layout.cell_instruction_multiline;

        public static MultilineInstructionCell Create(ViewGroup parent)
        {
            return new MultilineInstructionCell(LayoutInflater.FromContext(parent.Context).Inflate(LayoutId, parent, false));
        }

        private MultilineInstructionCell(View itemView) : base(itemView)
        {
            // `as` yields null instead of throwing when the root is not a TextView; Instruction
            // would then be null.
            Instruction = itemView as TextView;
        }
    }
}
