using System;

namespace LPWASInterface
{
	/// <summary>
	/// Values shared with the protected programs.
	/// </summary>
	public class Helper
	{
		/// <summary>
		/// Activation state of a module in a licence file, with the codes the activation state
		/// lists of CreateAdditionalKey and ModuleView store.
		/// </summary>
		public enum ActivationState
		{
			ALI_UNLOCKED = 0,
			ALI_DEMO = 1,
			ALI_INVALID = 2,
			ALI_NOREG = 3,
			ALI_LOCKSTATE_MISSING = 4
		}
	}
}
