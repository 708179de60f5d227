/*
 * Expands %name% and %name:prefix% placeholders in a template string. Format first has BuildValues
 * collect a key table from the current time, the newline and each argument's public properties,
 * then scans the template once. Each recognised placeholder is replaced by its FormatValue text;
 * an empty, over-long or unknown one leaves the '%' literal and scanning resumes at the next
 * character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

public static class TemplateFormatter
{
	/// <summary>
	/// Pairs a value with an optional format, applied with invariant culture only when the value is
	/// IFormattable; null renders as empty.
	/// </summary>
	internal class FormatValue
	{
		private object _value;

		private string _format;

		public object Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public string Format
		{
			get
			{
				return _format;
			}
			set
			{
				_format = value;
			}
		}

		public FormatValue(object value, string format = null)
		{
			Value = value;
			Format = format;
		}

		public override string ToString()
		{
			if (!string.IsNullOrEmpty(Format))
			{
				IFormattable formattable = Value as IFormattable;
				if (formattable != null)
				{
					return formattable.ToString(Format, CultureInfo.InvariantCulture);
				}
				return Value?.ToString() ?? string.Empty;
			}
			return Value?.ToString() ?? string.Empty;
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private static Dictionary<string, FormatValue> BuildValues(object[] args)
	{
		// Read once so t, d and unix describe the same instant.
		DateTime now = DateTime.Now;
		Dictionary<string, FormatValue> dictionary = new Dictionary<string, FormatValue>
		{
			{
				"t",
				new FormatValue(now, "T")
			},
			{
				"d",
				new FormatValue(now, "d")
			},
			{
				"unix",
				new FormatValue(new DateTimeOffset(now).ToUnixTimeSeconds())
			},
			{
				"newline",
				new FormatValue(Environment.NewLine)
			}
		};
		// Keys must be unique across built-ins and all arguments: Add throws ArgumentException on
		// a repeat, e.g. two arguments with a Name property.
		for (int i = 0; i < args.Length; i++)
		{
			PropertyInfo[] properties = args[i].GetType().GetProperties();
			foreach (PropertyInfo property in properties)
			{
				if (property.GetCustomAttributes(typeof(TemplateIgnoreAttribute), false).Length != 0)
				{
					continue;
				}
				object value = property.GetValue(args[i]);
				IEnumerable<PropertyFormatAttribute> enumerable = property.GetCustomAttributes(typeof(PropertyFormatAttribute), false).Cast<PropertyFormatAttribute>();
				// With no attribute the lowercased property name maps to the raw value; otherwise
				// each attribute adds its own key and format.
				if (enumerable.Count() == 0)
				{
					dictionary.Add(property.Name.ToLowerInvariant(), new FormatValue(value));
					continue;
				}
				IEnumerator<PropertyFormatAttribute> enumerator = enumerable.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						PropertyFormatAttribute current = enumerator.Current;
						string text = current.Name;
						dictionary.Add((text != null) ? text.ToLowerInvariant() : property.Name.ToLowerInvariant(), new FormatValue(value, current.Format));
					}
				}
				finally
				{
					enumerator?.Dispose();
				}
			}
		}
		return dictionary;
	}

	public static string Format(string template, params object[] args)
	{
		StringBuilder stringBuilder = new StringBuilder(template.Length);
		Dictionary<string, FormatValue> dictionary = BuildValues(args);
		for (int i = 0; i < template.Length; i++)
		{
			char c = template[i];
			if (c != '%')
			{
				stringBuilder.Append(c);
				continue;
			}
			int start = i + 1;
			int length = 0;
			// The closing '%' must fall within 31 characters of the opening one, so names of up to
			// 30 characters are recognised.
			int limit = Math.Min(i + 32, template.Length);
			for (int j = start; j < limit; j++)
			{
				if (template[j] == '%')
				{
					length = j - start;
					break;
				}
			}
			// An empty name, as in '%%', or no closing '%' in range copies this '%' literally.
			if (length <= 0)
			{
				stringBuilder.Append(c);
				continue;
			}
			string text = template.Substring(start, length);
			string prefix = string.Empty;
			int colon = 0;
			for (int k = 0; k < text.Length; k++)
			{
				if (text[k] == ':')
				{
					colon = k;
					break;
				}
			}
			// A colon at index 0 is not a separator, so '%:x%' looks up ':x'.
			if (colon > 0)
			{
				prefix = text.Substring(colon + 1);
				text = text.Substring(0, colon);
			}
			if (!dictionary.TryGetValue(text.ToLowerInvariant(), out FormatValue value))
			{
				stringBuilder.Append(c);
				continue;
			}
			string formatted = value.ToString();
			// Text after the colon goes before a non-empty value: '%user:@%' gives '@bob', or
			// nothing when user is empty.
			stringBuilder.Append((!string.IsNullOrEmpty(formatted) ? prefix : string.Empty) + formatted);
			// Moves i onto the closing '%'; the loop increment steps past it.
			i += length + 1;
		}
		return stringBuilder.ToString();
	}
}
