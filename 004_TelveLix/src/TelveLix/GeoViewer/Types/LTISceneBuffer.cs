using TelveLix;

namespace TelveLix.GeoViewer.Types
{
	public class LTISceneBuffer
	{
		protected unsafe TelveLix.LTISceneBuffer* m_imp;

		/// <summary>
		/// A null native buffer reports a width of 0.
		/// </summary>
		public unsafe uint Width
		{
			get
			{
				int result;
				if (m_imp != null)
				{
					TelveLix.LTISceneBuffer* pSceneBuf = m_imp;
					result = global::Module1.GetSceneBufferWidth(pSceneBuf);
				}
				else
				{
					result = 0;
				}
				return (uint)result;
			}
		}

		/// <summary>
		/// A null native buffer reports a height of 0.
		/// </summary>
		public unsafe uint Height
		{
			get
			{
				int result;
				if (m_imp != null)
				{
					TelveLix.LTISceneBuffer* pSceneBuf = m_imp;
					result = global::Module1.GetSceneBufferHeight(pSceneBuf);
				}
				else
				{
					result = 0;
				}
				return (uint)result;
			}
		}

		/// <summary>
		/// Stores the native pointer as given; no copy is made.
		/// </summary>
		public unsafe LTISceneBuffer(TelveLix.LTISceneBuffer* imp)
		{
			m_imp = imp;
		}

		public unsafe TelveLix.LTISceneBuffer* getImp()
		{
			return m_imp;
		}
	}
}
