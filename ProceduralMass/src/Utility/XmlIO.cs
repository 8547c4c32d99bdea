/*
 * Extension helpers read and write XmlNode attributes as strings, ints, floats and bools, and a
 * separate helper turns an integer into a color. Getters without a default throw FormatException
 * when the attribute is absent. Getters with a default return it only when the attribute is
 * absent; a present but unparsable value still throws from Parse, which uses the current culture.
 */
using System;
using System.Linq;
using System.Xml;
using System.Drawing;

namespace ProceduralMass.Utility
{
	public static class XmlIO
	{
		// Common Attributes
		public static void SetAttribute(this XmlNode xmlNode, XmlDocument xmlDoc, string attrName, object value)
		{
			// Append replaces any existing attribute with the same name, so repeated calls
			// overwrite. Value must be non-null because ToString is called on it.
			xmlNode.Attributes.Append(xmlDoc.CreateAttribute(attrName));
			xmlNode.Attributes[attrName].Value = value.ToString();
		}
		public static string GetAttribute(this XmlNode xmlNode, string attrName)
		{
			if (xmlNode.Attributes[attrName] == null)
				throw new FormatException();
			return xmlNode.Attributes[attrName].Value;
		}
		public static bool GetAttribute(this XmlNode xmlNode, string attrName, ref string value)
		{
			if (xmlNode.Attributes[attrName] == null)
				return false;
			value = xmlNode.Attributes[attrName].Value;
			return true;
		}
		/// <summary>
		/// The default is returned as its ToString text, not as the original object.
		/// </summary>
		public static string GetAttribute(this XmlNode xmlNode, string attrName, object defaultValue)
		{
			if (xmlNode.Attributes[attrName] == null)
				return defaultValue.ToString();
			return xmlNode.Attributes[attrName].Value;
		}
		public static int GetAttributeInt(this XmlNode xmlNode, string attrName)
		{
			return int.Parse(GetAttribute(xmlNode, attrName));
		}
		public static int GetAttributeInt(this XmlNode xmlNode, string attrName, int defaultValue)
		{
			string value = null;
			if (GetAttribute(xmlNode, attrName, ref value))
				return int.Parse(value);
			else
				return defaultValue;
		}
		public static float GetAttributeFloat(this XmlNode xmlNode, string attrName)
		{
			return float.Parse(GetAttribute(xmlNode, attrName));
		}
		public static float GetAttributeFloat(this XmlNode xmlNode, string attrName, float defaultValue)
		{
			string value = null;
			if (GetAttribute(xmlNode, attrName, ref value))
				return float.Parse(value);
			else
				return defaultValue;
		}
		public static bool GetAttributeBool(this XmlNode xmlNode, string attrName)
		{
			return bool.Parse(GetAttribute(xmlNode, attrName));
		}
		public static bool GetAttributeBool(this XmlNode xmlNode, string attrName, bool defaultValue)
		{
			string value = null;
			if (GetAttribute(xmlNode, attrName, ref value))
				return bool.Parse(value);
			else
				return defaultValue;
		}
	}
	public static class ColorUtility
	{
		/// <summary>
		/// Spreads the low 24 bits across the three channels. Bits are read three at a time, with
		/// bit k of each triple going to channel k (red, green, blue), and each earlier triple
		/// lands on a higher channel bit. For example, 1 gives (128,0,0), 2 gives (0,128,0) and 8
		/// gives (64,0,0), so neighbouring integers get far-apart colors.
		/// </summary>
		public static Color GetColor(int value)
		{
			int[] colors = new int[3];
			for (int j = 0; j < 8; j++)
			{
				for (int k = 0; k < 3; k++)
				{
					int v = value & 1;
					value = value >> 1;
					colors[k] |= (v << (7 - j));
				}
			}
			return Color.FromArgb(colors[0], colors[1], colors[2]);
		}
	}
}
