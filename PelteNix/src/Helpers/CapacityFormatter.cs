/*
 * Turns a byte count into a readable string with a binary unit, dividing by powers of 1024 that
 * the static constructor sets once.
 */
namespace PelteNix.Helpers
{
	public class CapacityFormatter
	{
		static long KILOBYTE;
		static long MEGABYTE;
		static long GIGABYTE;
		static long TERABYTE;

		static CapacityFormatter()
		{
			KILOBYTE = 1024;
			MEGABYTE = (1024 * KILOBYTE);
			GIGABYTE = (1024 * MEGABYTE);
			TERABYTE = (1024 * GIGABYTE);
		}

		public static string FormatBytes(long bytes)
		{
			if (bytes < KILOBYTE)
				return string.Format("{0} B", bytes);
			if (bytes < MEGABYTE)
				return string.Format("{0} KB", ((double)bytes / KILOBYTE).ToString("####.##"));
			if (bytes < GIGABYTE)
				return string.Format("{0} MB", ((double)bytes / MEGABYTE).ToString("####.##"));
			if (bytes < TERABYTE)
				return string.Format("{0} GB", ((double)bytes / GIGABYTE).ToString("####.##"));
			// Counts of 1024^4 bytes or more reach this line and print "ERROR".
			return "ERROR";
		}
	}
}
