/*
 * Provides independent static formatting helpers, with no shared state. They turn month numbers
 * into names, build a block-character spacer, and abbreviate numbers to k/M/B/T. They also round
 * to a digit count, rank strings by sorted position, produce spreadsheet-style letter labels and
 * join with commas.
 */
using System.Text;

namespace RENLAVIA.CorePublic;

public static class StringHelper
{
  /// <summary>
  /// Only 1 through 12 are valid; any other value throws instead of returning a default.
  /// </summary>
  public static string Month(int m){
    switch (m){
      case 1:{
        return "January";
      }
      case 2:{
        return "February";
      }
      case 3:{
        return "March";
      }
      case 4:{
        return "April" ;
      }
      case 5:{
        return "May";
      }
      case 6:{
        return "June" ;
      }
      case 7:{
        return "July" ;
      }
      case 8:{
        return "August";
      }
      case 9:{
        return "September";
      }
      case 10:{
        return "October";
      }
      case 11: {
        return "November" ;
      }
      case 12: {
        return "December";
      }
      default:{
        throw new ArgumentOutOfRangeException(nameof(m), "Month must be between 1 and 12.");
      }
    }
  }
	public static string Spacer(int depth)
	{
		// A depth of 0 gives an empty string; a negative depth makes the string constructor throw.
		return new string('█', depth);
	}
  /// <summary>
  /// Arms are tested top-down, and the first matching threshold wins. From 100 billion the value is
  /// already shown in trillions with two decimals, so 250,000,000,000 becomes 0.25T. Below 10,000,
  /// "#.0" keeps one decimal and drops a zero integer part: 0.5 becomes .5 and 1234 becomes 1234.0.
  /// Negative numbers always reach the last arm.
  /// </summary>
  public static string ToKiloFormat(this double num) {
    return num switch {
      >= 1000000000000    => (num / 1000000000000.0).ToString("0.#T", System.Globalization.CultureInfo.InvariantCulture),
      >= 100000000000     => (num / 1000000000000.0).ToString("0.##T", System.Globalization.CultureInfo.InvariantCulture),
      >= 10000000000      => (num / 1000000000.0).ToString("0.#B", System.Globalization.CultureInfo.InvariantCulture),
      >= 1000000000       => (num / 1000000000.0).ToString("0.##B", System.Globalization.CultureInfo.InvariantCulture),
      >= 100000000        => (num / 1000000.0).ToString("0.#M", System.Globalization.CultureInfo.InvariantCulture),
      >= 1000000          => (num / 1000000.0).ToString("0.##M", System.Globalization.CultureInfo.InvariantCulture),
      >= 100000           => (num / 1000.0).ToString("0.#k", System.Globalization.CultureInfo.InvariantCulture),
      >= 10000            => (num / 1000.0).ToString("0.##k", System.Globalization.CultureInfo.InvariantCulture),
      _                   => num.ToString("#.0", System.Globalization.CultureInfo.InvariantCulture)
    };
  }

  /// <summary>
  /// Stops at billions because int cannot reach a trillion. For example, 123456 becomes 123.5k and
  /// 12340 becomes 12.34k; 0 becomes .0.
  /// </summary>
  public static string ToKiloFormat(this int num) {
    return num switch {
      >= 1000000000   => (num / 1000000000.0).ToString("0.##B", System.Globalization.CultureInfo.InvariantCulture),
      >= 100000000    => (num / 1000000.0).ToString("0.#M", System.Globalization.CultureInfo.InvariantCulture),
      >= 1000000      => (num / 1000000.0).ToString("0.##M", System.Globalization.CultureInfo.InvariantCulture),
      >= 100000       => (num / 1000.0).ToString("0.#k", System.Globalization.CultureInfo.InvariantCulture),
      >= 10000        => (num / 1000.0).ToString("0.##k", System.Globalization.CultureInfo.InvariantCulture),
      _               => num.ToString("#.0", System.Globalization.CultureInfo.InvariantCulture)
    };
  }

  // Round to a decimal place
  public static string GetFormattedValue(double value, int digits) {
    // For negative digits the factor is 10, 100 and so on, so the value is rounded to tens or
    // hundreds: digits -2 turns 1234.5 into 1200. Non-negative digits ignore the factor and use
    // fixed-point format.
    double factor = Math.Pow(10, -digits);
    if (digits < 0)
      return (Math.Round(value / factor, 0) * factor).ToString();
    else
      return value.ToString("F" + digits.ToString());
  }

  /// <summary>
  /// Returns each input string's index in a sorted copy, in original order. Duplicates share their
  /// first sorted index, so [b, a, b] gives [1, 0, 1].
  /// </summary>
  public static List<int> SortStringList(List<string> inputList)
  {
    List<string> sortedList = new List<string>(inputList);
    sortedList.Sort();

    List<int> result = new List<int>();

    foreach (string item in inputList)
    {
      result.Add(sortedList.IndexOf(item));
    }

    return result;
  }

  /// <summary>
  /// Builds labels for 1..n as A..Z, then AA, AB and so on; n of zero or less throws.
  /// </summary>
  public static List<string> GetAlphabetCombinations(int n)
  {
    if (n <= 0)
      throw new ArgumentException("Input must be greater than zero.");

    var combinations = new List<string>();
    int alphabetSize = 26; // Letters A-Z

    for (int i = 1; i <= n; i++)
    {
      var combination = new StringBuilder();
      int temp = i;

      while (temp > 0)
      {
        // Works in base 26 with no zero digit, so subtracting 1 maps 1..26 to A..Z. For i=28,
        // remainder 1 gives B and temp becomes 1, then remainder 0 gives A, producing AB.
        int remainder = (temp - 1) % alphabetSize;
        char letter = (char)('A' + remainder);
        combination.Insert(0, letter);
        temp = (temp - 1) / alphabetSize;
      }

      combinations.Add(combination.ToString());
    }

    return combinations;
  }

  /// <summary>
  /// An empty sequence yields an empty string.
  /// </summary>
  public static string ToCommaSeparated(this IEnumerable<string> values) => string.Join(", ", values);
}
