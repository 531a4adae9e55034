using k2.@base;
using iol;

namespace IOLWrapper
{
	public class ManagedImageMedia : ImageMediaHandle
	{
		public unsafe ManagedImageMedia(ImageMedia* iolImageMedia) : base(iolImageMedia)
		{
		}

		public unsafe static PrimType* mapToK2BaseType(PrimType* t, PrimitiveType primitiveType)
		{
			switch (primitiveType)
			{
				case PrimitiveType.TYPE_INT8:
					*(long*)t = 2L;
					break;
				case PrimitiveType.TYPE_INT16:
					*(long*)t = 3L;
					break;
				case PrimitiveType.TYPE_INT32:
					*(long*)t = 4L;
					break;
				case PrimitiveType.TYPE_INT64:
					*(long*)t = 5L;
					break;
				case PrimitiveType.TYPE_UINT8:
					*(long*)t = 6L;
					break;
				case PrimitiveType.TYPE_UINT16:
					*(long*)t = 7L;
					break;
				case PrimitiveType.TYPE_UINT32:
					*(long*)t = 8L;
					break;
				case PrimitiveType.TYPE_UINT64:
					*(long*)t = 9L;
					break;
				case PrimitiveType.TYPE_FLOAT32:
					*(long*)t = 10L;
					break;
				case PrimitiveType.TYPE_FLOAT64:
					*(long*)t = 11L;
					break;
				default:
					throw new IOLException("Unsupported primitive type.");
			}
			return t;
		}

		public enum ColorModelType
		{
			GRAY,
			RGB,
			RGBA,
			UNKNOWN
		}

		public enum PrimitiveType
		{
			TYPE_INT8 = 2,
			TYPE_INT16,
			TYPE_INT32,
			TYPE_INT64,
			TYPE_UINT8,
			TYPE_UINT16,
			TYPE_UINT32,
			TYPE_UINT64,
			TYPE_FLOAT32,
			TYPE_FLOAT64
		}
	}
}
