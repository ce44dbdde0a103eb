/*
 * Shared UTF-8 encoding that writes no byte order mark.
 */
using System.Text;

public static class StringUtils
{
	public static readonly Encoding utf8WithoutBom = new UTF8Encoding (false);
}
