/*
 * View notified by LimitModel with the kind of update to apply.
 */
using System.Windows.Forms;

namespace ZenriVio
{
    public interface LimitView
    {
        void UpdateFromModel(LimitModel.UpdateType updateType);
    }
}
