/*
 * Wraps native image media: its id, X and Y sizes, colour model, pixel buffer and primitive type,
 * each read or written through a Module1 call. Enums cross the boundary as plain integers, so
 * their numbering must match the native side. The primitive type travels through a PrimType block
 * that mapToK2BaseType fills. The buffer getter returns a new, owning ManagedImageBuffer.
 */
using k2.@base;
using iol;
using System;

namespace IOLWrapper
{
	public class ManagedImageMedia : ImageMediaHandle
	{
		public unsafe ManagedImageMedia(ImageMedia* iolImageMedia) : base(iolImageMedia)
		{
		}

		/// <summary>
		/// Writes into the 8 bytes at t the number equal to the enum's own value, so TYPE_FLOAT32
		/// (10) writes 10. It returns t so the result can be passed straight to a setter.
		/// </summary>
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
					// Any value outside TYPE_INT8..TYPE_FLOAT64, such as a cast 0 or 12, stops
					// here before the native setter is called.
					throw new IOLException("Unsupported primitive type.");
			}
			return t;
		}

		/// <summary>
		/// GRAY is 0 and UNKNOWN is 3; the value is cast to and from a native int without any
		/// check.
		/// </summary>
		public enum ColorModelType
		{
			GRAY,
			RGB,
			RGBA,
			UNKNOWN
		}

		/// <summary>
		/// Numbering starts at 2, so TYPE_INT16 is 3 and TYPE_FLOAT64 is 11.
		/// </summary>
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

		public unsafe ManagedImageMedia() : base(Module1.NewImageMedia())
		{
		}

		public unsafe string getId()
		{
			string result = Module1.GetImageMediaId(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe ulong sizeX()
		{
			ulong result = Module1.GetImageMediaSizeX(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setSizeX(ulong sizeX)
		{
			Module1.SetImageMediaSizeX(this.GetInstance(), sizeX);
			GC.KeepAlive(this);
		}

		public unsafe ulong sizeY()
		{
			ulong result = Module1.GetImageMediaSizeY(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setSizeY(ulong sizeY)
		{
			Module1.SetImageMediaSizeY(this.GetInstance(), sizeY);
			GC.KeepAlive(this);
		}

		public unsafe ColorModelType getColorModelType()
		{
			ColorModelType result = (ColorModelType)Module1.GetImageMediaColorModel(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setColorModelType(ColorModelType colorModelType)
		{
			Module1.SetImageMediaColorModel(this.GetInstance(), (int)colorModelType);
			GC.KeepAlive(this);
		}

		public unsafe ManagedImageBuffer getImageBuffer()
		{
			// The returned ManagedImageBuffer owns this pointer and will clear and delete it when
			// disposed.
			ManagedImageBuffer result = new ManagedImageBuffer(Module1.GetImageMediaBuffer(this.GetInstance()));
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setImageBuffer(ManagedImageBuffer imageBuffer)
		{
			Module1.SetImageMediaBuffer(this.GetInstance(), imageBuffer.GetInstance());
			GC.KeepAlive(imageBuffer);
			GC.KeepAlive(this);
		}

		public unsafe PrimitiveType getPrimitiveType()
		{
			// The caller owns the returned PrimType. Its first 8 bytes are read as the enum value,
			// and the block is then passed to Module1.delete.
			PrimType* t = Module1.GetImageMediaPrimType(this.GetInstance());
			PrimitiveType result = (PrimitiveType)(*(long*)t);
			Module1.delete(t, 8UL);
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void setPrimitiveType(PrimitiveType primitiveType)
		{
			// t lives on the stack only for this call; mapToK2BaseType fills it before its address
			// reaches the native setter.
			PrimType t;
			Module1.SetImageMediaPrimType(this.GetInstance(), ManagedImageMedia.mapToK2BaseType(&t, primitiveType));
			GC.KeepAlive(this);
		}
	}
}
