/// <summary>
/// Splits whole seconds into hours, minutes and seconds, each padded to at least two digits, so
/// 3725 gives "01:02:05" and 360000 gives "100:00:00".
/// </summary>
public static class TimeFormatter
{

	/// <summary>
	/// Formats "123" seconds into "00:02:03"
	/// </summary>
	public static string TotalSecondsToHourMinuteSeconds (int totalSeconds)
	{
		int hrs = totalSeconds / (60 * 60);
		totalSeconds = totalSeconds % (60 * 60);
		int mins = totalSeconds / 60;
		totalSeconds = totalSeconds % (60);
		int seconds = totalSeconds;
		
		var hrsStr = hrs.ToString("00");
		var minsStr = mins.ToString("00");
		var secondsStr = seconds.ToString("00");
		return hrsStr + ":" + minsStr + ":" + secondsStr;
	}
}
