using System;

/// <summary>
/// Contains utility methods for working with strings.
/// </summary>
public static class StringUtils
{

  /// <summary>
  /// Replaces placeholders in a format string with the specified replacement values.
  /// </summary>
  /// <param name="format">The format string containing placeholders in the format {index}.</param>
  /// <param name="replacements">The replacement values to insert into the format string.</param>
  /// <returns>A string with placeholders replaced by the corresponding replacement values.</returns>
  public static string ReplacePlaceholders(string format, params object[] replacements)
  {
    // An empty format also throws, even though the exception message mentions only null.
    if (string.IsNullOrEmpty(format) || replacements == null)
    {
      throw new ArgumentNullException("Input format or replacements cannot be null.");
    }

    for (int i = 0; i < replacements.Length; i++)
    {
      // Placeholders are replaced in index order, and a replacement that itself contains "{1}" can
      // be filled by a later pass. A null element throws.
      format = format.Replace($"{{{i}}}", replacements[i].ToString());
    }

    return format;
  }


}
