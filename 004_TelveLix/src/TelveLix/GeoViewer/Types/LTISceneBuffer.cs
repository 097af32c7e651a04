/*
 * Wraps a native scene buffer pointer and reads its size and individual pixels through native
 * getters. A null pointer reports a size of 0 by 0.
 */
using TelveLix;

namespace TelveLix.GeoViewer.Types
{
	public class LTISceneBuffer
	{
		private protected unsafe TelveLix.LTISceneBuffer* m_imp;

		public unsafe uint Width
		{
			get
			{
				int result;
				if (m_imp != null)
				{
					result = global::Module1.GetSceneBufferWidth(m_imp);
				}
				else
				{
					result = 0;
				}
				return (uint)result;
			}
		}

		public unsafe uint Height
		{
			get
			{
				int result;
				if (m_imp != null)
				{
					result = global::Module1.GetSceneBufferHeight(m_imp);
				}
				else
				{
					result = 0;
				}
				return (uint)result;
			}
		}

		/// <summary>
		/// Stores the pointer as given; getImp returns it unchanged.
		/// </summary>
		internal unsafe LTISceneBuffer(TelveLix.LTISceneBuffer* imp)
		{
			m_imp = imp;
		}

		internal unsafe TelveLix.LTISceneBuffer* getImp()
		{
			return m_imp;
		}

		/// <summary>
		/// The samples of the pixel at column x, row y of the buffer, one entry per band.
		/// </summary>
		public unsafe LTISampleParams[] extractPixel(int x, int y)
		{
			// The pixel is copied into a local, and create reads each band's value out of that
			// copy. The returned samples therefore hold plain values, not references into the
			// buffer.
			TelveLix.LTIPixel pixel = global::Module1.GetSceneBufferPixel(m_imp, x, y);
			return LTISampleParams.create(&pixel);
		}
	}
}
