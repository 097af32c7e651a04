/*
 * Common base for the marshaling helpers, holding a static flag set to true.
 */
namespace msclr.interop
{
	internal class context_node_base
	{
		public static bool _Needs_Context = true;
	}
}
