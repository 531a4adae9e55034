/*
 * Exposes a native date-time as year, month, day, hour, minute and second. Each part is read by
 * dereferencing the int pointer that a Module1 accessor returns. Conversion to and from
 * System.DateTime works at whole-second precision, and equality compares the six parts one by one.
 * Ownership comes from NativeDateTimeHandle, which passes the pointer to Module1.delete on Dispose
 * or finalization.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using iol;

namespace IOLWrapper
{
	public class ManagedDateTime : NativeDateTimeHandle
	{
		public unsafe ManagedDateTime(iol.DateTime* iolDateTime) : base(iolDateTime)
		{
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsValid()
		{
			bool result = Module1.IsTimeValid(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int GetYear()
		{
			// The pointer returned by the accessor is read immediately, before GC.KeepAlive allows
			// this wrapper to become collectable.
			int result = *Module1.GetYearPart(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int GetMonth()
		{
			int result = *Module1.GetMonthPart(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int GetDay()
		{
			int result = *Module1.GetDayPart(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int GetHour()
		{
			int result = *Module1.GetHourPart(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int GetMinute()
		{
			int result = *Module1.GetMinutePart(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		public unsafe int GetSecond()
		{
			int result = *Module1.GetSecondPart(this.GetInstance());
			GC.KeepAlive(this);
			return result;
		}

		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe static bool op_Equality(ManagedDateTime dateTime1, ManagedDateTime dateTime2)
		{
			// Parts are compared from year down to second, and the && chain stops at the first
			// mismatch. Both operands must be non-null, or GetInstance throws
			// NullReferenceException.
			return *Module1.GetYearPart(dateTime1.GetInstance()) == *Module1.GetYearPart(dateTime2.GetInstance()) && *Module1.GetMonthPart(dateTime1.GetInstance()) == *Module1.GetMonthPart(dateTime2.GetInstance()) && *Module1.GetDayPart(dateTime1.GetInstance()) == *Module1.GetDayPart(dateTime2.GetInstance()) && *Module1.GetHourPart(dateTime1.GetInstance()) == *Module1.GetHourPart(dateTime2.GetInstance()) && *Module1.GetMinutePart(dateTime1.GetInstance()) == *Module1.GetMinutePart(dateTime2.GetInstance()) && *Module1.GetSecondPart(dateTime1.GetInstance()) == *Module1.GetSecondPart(dateTime2.GetInstance());
		}

		public static ManagedDateTime FromSystemDateTime(System.DateTime dateTime)
		{
			// Milliseconds, finer ticks and DateTime.Kind are dropped here; only the six
			// whole-second parts reach the native constructor.
			return new ManagedDateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, dateTime.Second);
		}

		public unsafe ManagedDateTime(int year, int month, int day, int hour, int minute, int second) : base(Module1.NewDateTime(year, month, day, hour, minute, second))
		{
		}

		public static ManagedDateTime Now()
		{
			// Uses UtcNow, so the stored parts are UTC rather than local time.
			return ManagedDateTime.FromSystemDateTime(System.DateTime.UtcNow);
		}

		public static System.DateTime ToSystemDateTime(ManagedDateTime dateTime)
		{
			// The System.DateTime constructor throws ArgumentOutOfRangeException if the native
			// parts form no valid date, for example month 13. The result has Kind Unspecified.
			return new System.DateTime(dateTime.GetYear(), dateTime.GetMonth(), dateTime.GetDay(), dateTime.GetHour(), dateTime.GetMinute(), dateTime.GetSecond());
		}
	}
}
