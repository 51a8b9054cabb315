/*
 * Text-backed value fields: a Property accepts a string through FormattedString, parses it into a
 * typed value or throws ArgumentOutOfRangeException, and keeps normalized text for display. Two
 * wrappers change how an inner property behaves: OptionalProperty lets blank mean not used, and
 * EnabledProperty ignores input and shows "-" while disabled. They nest, as in
 * EnabledProperty(OptionalProperty(Mm)). The leaf types hold an integer, an on/off flag or a
 * number with a unit stored in a base unit. copyProperty makes a deep copy through each type's
 * copy constructor, which runs copyFrom down the class chain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using UsbLibrary;

namespace ncPODNamespace
{
	/// <summary>
	/// Leaf subclasses set formattedString inside parse only after a match. The base getter returns
	/// that field and the setter only forwards to parse, so a failed parse leaves the previous
	/// value and text in place.
	/// </summary>
	[Serializable]
	internal abstract class Property
	{
		protected string formattedString;

		protected abstract void parse(String input);

		internal abstract Property copyProperty();

		protected virtual void copyFrom(Property another)
		{
			formattedString = another.formattedString;
		}

		/// <summary>
		/// Returns this, so a property can be made and filled in one expression; a bad string
		/// throws just as the setter does.
		/// </summary>
		internal Property fromString(String setFormattedString)
		{
			FormattedString = setFormattedString;
			return this;
		}

		/// <summary>
		/// Leaf properties return themselves, so a chain of InnerProperty calls ends at the
		/// property that holds the value.
		/// </summary>
		internal virtual Property InnerProperty
		{
			get
			{
				return this;
			}
		}

		internal virtual bool NotUsed
		{
			get
			{
				return false;
			}
		}

		internal virtual String FormattedString
		{
			get
			{
				return formattedString;
			}
			set
			{
				parse(value);
			}
		}
	}

	[Serializable]
	internal class OptionalProperty : Property
	{
		private Property innerProperty;
		private bool notUsed;

		/// <summary>
		/// Blank or whitespace-only input marks the field unused and leaves the inner value
		/// untouched. Other text goes to the inner property, and its range error is rethrown with "
		/// or blank" added, so the message also lists blank as valid.
		/// </summary>
		protected override void parse(String input)
		{
			Match m = Regex.Match(input,
				@"^\s*$",
				RegexOptions.IgnoreCase);

			if (m.Success)
			{
				notUsed = true;
				formattedString = "";
			}
			else
			{
				try
				{
					innerProperty.FormattedString = input;
					notUsed = false;
				}
				catch (ArgumentOutOfRangeException e)
				{
					throw new ArgumentOutOfRangeException(e.Message + " or blank");
				}
			}
		}

		/// <summary>
		/// Starts blank, so a new optional field reports NotUsed until text is entered.
		/// </summary>
		internal OptionalProperty(Property setInnerProperty)
		{
			innerProperty = setInnerProperty;
			FormattedString = "";
		}

		internal OptionalProperty(OptionalProperty another)
		{
			copyFrom(another);
		}

		protected override void copyFrom(Property another)
		{
			base.copyFrom(another);
			innerProperty = ((OptionalProperty)another).innerProperty.copyProperty();
			notUsed = ((OptionalProperty)another).notUsed;
		}

		internal override Property copyProperty()
		{
			return new OptionalProperty(this);
		}

		#region Property Members

		internal override Property InnerProperty
		{
			get
			{
				return innerProperty;
			}
		}

		/// <summary>
		/// True when this field is blank or the inner property reports not used, so the state
		/// passes outward through nested wrappers.
		/// </summary>
		internal override bool NotUsed
		{
			get
			{
				return notUsed || innerProperty.NotUsed;
			}
		}

		/// <summary>
		/// Only the getter is overridden; assignments still reach parse through the base setter. A
		/// blank field shows "", otherwise the inner property's normalized text.
		/// </summary>
		internal override String FormattedString
		{
			get
			{
				if (notUsed) return formattedString;
				return innerProperty.FormattedString;
			}
		}

		#endregion
	}

	/// <summary>
	/// parse is empty because the overridden setter sends text straight to the inner property; this
	/// wrapper's own text is only the "-" shown while disabled.
	/// </summary>
	[Serializable]
	internal class EnabledProperty : Property
	{
		private Property innerProperty;
		private bool enabled;

		protected override void parse(String input)
		{
		}

		/// <summary>
		/// Starts disabled, so the field shows "-" until Enabled is set.
		/// </summary>
		internal EnabledProperty(Property setInnerProperty)
		{
			innerProperty = setInnerProperty;
			Enabled = false;
		}

		internal EnabledProperty(EnabledProperty another)
		{
			copyFrom(another);
		}

		protected override void copyFrom(Property another)
		{
			base.copyFrom(another);
			innerProperty = ((EnabledProperty)another).innerProperty.copyProperty();
			enabled = ((EnabledProperty)another).enabled;
		}


		internal override Property copyProperty()
		{
			return new EnabledProperty(this);
		}
		
		#region Property Members

		internal override String FormattedString
		{
			get
			{
				if (enabled)
				{
					return innerProperty.FormattedString;
				}
				else
				{
					return formattedString;
				}
			}
			set
			{
				if (enabled) innerProperty.FormattedString = value;

				// The setter for innerProperty will throw a ArgumentOutOfRangeException
				// if the value string is no good. If no exception is thrown then the value 
				// string is ok, and we don't need to set the formattedString because the 
				// innerProperty will handle it, and this property needs only to respond to 
				// the getter for FormattedString to return the value of the inner property.
			}
		}

		internal bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				// Disabling never clears the inner value, so re-enabling shows the earlier inner
				// text again.
				enabled = value;
				if (!enabled)
				{
					// there is no way of disabling the inner property, so we
					// just set the formatted string to something nice for display
					formattedString = "-";
				}
			}
		}

		internal override Property InnerProperty
		{
			get
			{
				return innerProperty;
			}
		}

		/// <summary>
		/// A disabled field counts as not used whatever its inner text holds, so callers test one
		/// flag for disabled or blank.
		/// </summary>
		internal override bool NotUsed
		{
			get
			{
				return !enabled || innerProperty.NotUsed;
			}
		}

		#endregion
	}

	[Serializable]
	internal class IntProperty : Property
	{
		private int integer;

		/// <summary>
		/// Takes an optional minus sign and digits, with surrounding whitespace: " 007 " stores 7
		/// but keeps "007" as its text.
		/// </summary>
		protected override void parse(String input)
		{
			Match m = Regex.Match(input,
				@"^\s*([-]?\d+)\s*$",
				RegexOptions.IgnoreCase);

			if (!m.Success) throw new ArgumentOutOfRangeException(
				"Input", input, "Should be integer N");

			String intStr = m.Groups[1].Captures[0].ToString();
			integer = int.Parse(intStr);
			formattedString = intStr;
		}

		internal IntProperty()
		{
			FormattedString = "0";
		}

		internal IntProperty(IntProperty another)
		{
			copyFrom(another);
		}

		protected override void copyFrom(Property another)
		{
			base.copyFrom(another);
			integer = ((IntProperty)another).integer;
		}

		internal override Property copyProperty()
		{
			return new IntProperty(this);
		}

		internal int Integer
		{
			get
			{
				return integer;
			}
			set
			{
				integer = value;
			}
		}
	}

	[Serializable]
	internal class OnOrOffProperty : Property
	{
		private bool onOrOff;

		/// <summary>
		/// Matches on or off in any case and lower-cases the text, so " ON " stores true with text
		/// "on".
		/// </summary>
		protected override void parse(String input)
		{
			Match m = Regex.Match(input,
				@"^\s*(on|off)\s*$",
				RegexOptions.IgnoreCase);

			if (!m.Success) throw new ArgumentOutOfRangeException(
				"Input", input, "Should be \"on\" or \"off\"");

			String OnOrOffStr = m.Groups[1].Captures[0].ToString().ToLower();
			onOrOff = (OnOrOffStr == "on");
			formattedString = OnOrOffStr;
		}

		internal OnOrOffProperty()
		{
			FormattedString = "off";
		}

		internal OnOrOffProperty(OnOrOffProperty another)
		{
			copyFrom(another);
		}

		protected override void copyFrom(Property another)
		{
			base.copyFrom(another);
			onOrOff = ((OnOrOffProperty)another).onOrOff;
		}

		internal override Property copyProperty()
		{
			return new OnOrOffProperty(this);
		}

		internal bool OnOrOff
		{
			get
			{
				return onOrOff;
			}
			set
			{
				onOrOff = value;
			}
		}
	}

	/// <summary>
	/// factor is how many base units one unitString equals; parse multiplies by it and inUnits
	/// divides by it.
	/// </summary>
	[Serializable]
	internal class Conversion
	{
		internal String unitString;
		internal double factor;

		internal Conversion(String setUnitString, double setFactor)
		{
			unitString = setUnitString;
			factor = setFactor;
		}

		internal Conversion(Conversion another)
		{
			unitString = another.unitString;
			factor = another.factor;
		}

		internal static double in_to_mm(double inches)
		{
			return (inches * Machine.MillimetersPerInch);
		}
	}

	[Serializable]
	internal abstract class DoubleWithUnitProperty : Property
	{
		private String enteredUnitString;
		private bool negativeEnabled;
		private double quantity;
		private string unitString;
		private List<Conversion> conversions = new List<Conversion>();

		/// <summary>
		/// Joins the unit names with | for the regex alternation and for error text, as in "mm|in".
		/// Removing the trailing bar relies on the constructor adding the base unit first.
		/// </summary>
		private string allUnitsString()
		{
			StringBuilder result = new StringBuilder();
			foreach (Conversion c in conversions)
			{
				result.Append(c.unitString);
				result.Append('|');
			}
			result.Remove(result.Length-1, 1);
			return result.ToString();
		}

		/// <summary>
		/// The base unit is registered with factor 1 before "0 unit" is parsed, because parse
		/// builds its pattern from the conversion list; subclasses add their other units after this
		/// runs.
		/// </summary>
		internal DoubleWithUnitProperty(String setUnitString)
		{
			negativeEnabled = true;
			unitString = setUnitString;
			addConversion(new Conversion(unitString, 1.0));
			FormattedString = "0 " + unitString;
		}

		internal DoubleWithUnitProperty(DoubleWithUnitProperty another)
		{
			copyFrom(another);
		}

		protected override void copyFrom(Property another)
		{
			base.copyFrom(another);
			conversions = new List<Conversion>();
			foreach (Conversion c in ((DoubleWithUnitProperty)another).conversions)
			{
				conversions.Add(new Conversion(c));
			}
			negativeEnabled = ((DoubleWithUnitProperty)another).negativeEnabled;
			enteredUnitString = ((DoubleWithUnitProperty)another).enteredUnitString;
			quantity = ((DoubleWithUnitProperty)another).quantity;
			unitString = ((DoubleWithUnitProperty)another).unitString;
		}

		internal void addConversion(Conversion conversion)
		{
			conversions.Add(conversion);
		}

		internal bool NegativeEnabled
		{
			get
			{
				return negativeEnabled;
			}
			set
			{
				negativeEnabled = value;
			}
		}

		/// <summary>
		/// Both operators return the quantity in the base unit, so a Mm field yields millimetres
		/// even when inches were typed.
		/// </summary>
		public static implicit operator double(DoubleWithUnitProperty property)
		{ 
			return property.Quantity; 
		}

		public static implicit operator float(DoubleWithUnitProperty property)
		{
			return (float)property.Quantity;
		}
		
		#region Property Members

		internal String EnteredUnitString
		{
			get
			{
				return enteredUnitString;
			}
		}

		/// <summary>
		/// Units are compared exactly. parse lower-cases the matched unit and the units added by
		/// the classes below are lower case, so parsed units are found. An unregistered name throws
		/// ApplicationException.
		/// </summary>
		internal double conversionFactorForUnitString(String aUnitString)
		{
			foreach (Conversion c in conversions)
			{
				if (c.unitString == aUnitString)
				{
					return c.factor;
				}
			}
			throw new ApplicationException(string.Format("cannot convert to {0}", aUnitString));
		}

		internal double inEnteredUnits(double value)
		{
			return inUnits(value, EnteredUnitString);
		}

		internal double inUnits(String aUnitString)
		{
			return inUnits(quantity, aUnitString);
		}

		/// <summary>
		/// Divides by the unit's factor to convert out of the base unit: 180 s in "min" gives 180 /
		/// 60 = 3.
		/// </summary>
		internal double inUnits(double value, String aUnitString)
		{
			return value / conversionFactorForUnitString(aUnitString);
		}

		internal double Quantity
		{
			get
			{
				return quantity;
			}
			set
			{
				// No space is placed before the unit, but parse allows optional whitespace, so
				// "12.5000000000mm" still parses. The invariant culture keeps the dot that parse
				// expects.
				FormattedString = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F10}", value) + unitString;
			}
		}

		/// <summary>
		/// Group 1 is the signed number and group 4 the unit. The number is scaled into the base
		/// unit and the text is rebuilt with one space: for MmPerSec, "90 MM/MIN" gives 90 × 1/60 =
		/// 1.5 mm/s with text "90 mm/min". Exponents or a trailing dot such as "5." do not match
		/// and throw.
		/// </summary>
		protected override void parse(String input)
		{
			Match m = Regex.Match(input,
				@"^\s*(" + (negativeEnabled ? "[-]?" : "") + @"(\d+(\.\d+)?|\.\d+))\s*(" + allUnitsString() + @")\s*$",
				RegexOptions.IgnoreCase);

			if (!m.Success) throw new ArgumentOutOfRangeException(
				"Input", input, "Should be N " + allUnitsString());

			String quantityStr = m.Groups[1].Captures[0].ToString();
			enteredUnitString = m.Groups[4].Captures[0].ToString().ToLower();

			quantity = double.Parse(quantityStr, System.Globalization.CultureInfo.InvariantCulture) * conversionFactorForUnitString(enteredUnitString);

			formattedString = quantityStr + " " + enteredUnitString;
		}

		#endregion
	}

	[Serializable]
	internal class Mm : DoubleWithUnitProperty
	{
		internal Mm()
			:
			base("mm")
		{
			addConversion(new Conversion("in", Machine.MillimetersPerInch));
		}

		internal Mm(Mm another)
			:
			base(another)
		{
		}

		internal override Property copyProperty()
		{
			return new Mm(this);
		}

	}

	[Serializable]
	internal class MmPerSec : DoubleWithUnitProperty
	{
		/// <summary>
		/// Every unit is stored as mm/s; the per-minute factors divide by 60, so "600 mm/min"
		/// becomes 10 mm/s.
		/// </summary>
		internal MmPerSec()
			:
			base("mm/s")
		{
			addConversion(new Conversion("in/s", Machine.MillimetersPerInch));
			addConversion(new Conversion("mm/min", 1.0 / 60.0));
			addConversion(new Conversion("in/min", Machine.MillimetersPerInch / 60.0));
		}

		internal MmPerSec(MmPerSec another)
			:
			base(another)
		{
		}

		internal override Property copyProperty()
		{
			return new MmPerSec(this);
		}
	}

	[Serializable]
	internal class MmPerSecPerSec : DoubleWithUnitProperty
	{
		internal MmPerSecPerSec()
			:
			base("mm/s/s")
		{
			addConversion(new Conversion("in/s/s", Machine.MillimetersPerInch));
		}

		internal MmPerSecPerSec(MmPerSecPerSec another)
			:
			base(another)
		{
		}

		internal override Property copyProperty()
		{
			return new MmPerSecPerSec(this);
		}

	}

	[Serializable]
	internal class Seconds : DoubleWithUnitProperty
	{
		/// <summary>
		/// Stored in seconds: "2 min" becomes 120 and "250 ms" becomes 0.25.
		/// </summary>
		internal Seconds()
			:
			base("s")
		{
			addConversion(new Conversion("min", 60.0));
			addConversion(new Conversion("ms", 1.0 / 1000.0));
		}

		internal Seconds(Seconds another)
			:
			base(another)
		{
		}

		internal override Property copyProperty()
		{
			return new Seconds(this);
		}

	}

	[Serializable]
	internal class StepPerMm : DoubleWithUnitProperty
	{
		internal StepPerMm()
			:
			base("step/mm")
		{
			// One inch spans Machine.MillimetersPerInch millimetres, so N step/in equals N /
			// Machine.MillimetersPerInch step/mm.
			addConversion(new Conversion("step/in", 1 / Machine.MillimetersPerInch));

			// This value is not set from the enclosing Axis.StepPerMm,
			// but only as a default, in case it isn't set.
			FormattedString = "10000 step/mm";
		}

		internal StepPerMm(StepPerMm another)
			:
			base(another)
		{
		}

		internal override Property copyProperty()
		{
			return new StepPerMm(this);
		}

	}
}
