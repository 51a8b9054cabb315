/*
 * Base for labels that refresh on each ncPOD status change. RemoveDependencies drops the static
 * subscription that keeps the label referenced.
 */
namespace ncPOD_Sdk
{
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;

	public abstract class MachineLabel : Label
	{
		internal MachineLabel()
		{
			ncPOD.StatusChanged += new ActionHandler(this.statusChanged);
		}

		public void RemoveDependencies()
		{
			ncPOD.StatusChanged -= new ActionHandler(this.statusChanged);
		}

		protected virtual void statusChanged()
		{
		}
	}
}
