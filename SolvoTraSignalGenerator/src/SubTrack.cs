/*
 * Keeps one sub-track's settings as public fields and turns them into an XML element and back.
 * GetNode writes each field only when it differs from its initializer, as a child element whose V
 * attribute holds the invariant-culture text. The XmlNode constructor reads back only the elements
 * it finds, so omitted fields fall back to those same initializers. The four pattern arrays go
 * through PatternNode on save and LoadPattern on load: a built-in shape is stored as a Type name
 * plus Length, and any other array as one indexed P child per entry.
 */
using System;
using System.Globalization;
using System.Xml;


namespace SolvoTra.SignalGenerator
{
	/// <summary>
	/// Timing, frequency, volume and modulation settings of a sub-track.
	/// </summary>
	[Serializable]
	public class SubTrack : System.Xml.IHasXmlNode
	{
		/// <summary>
		/// TOn and TAtt start at 0.1 and TOff at 0; GetNode tests against these exact values, so a
		/// default changed here must change there too, or files saved before will load with
		/// different values.
		/// </summary>
		public double TOn = 0.1;		
		public double TOff;
		public double TAtt = 0.1;	

		/// <summary>
		/// BF starts at 600 and Vol at 0.5, with BFC and VolC at 0; the same pairing with the tests
		/// in GetNode applies.
		/// </summary>
		public double BF = 600;			
		public double BFC;				
		/// <summary>
		/// Left null by the parameterless constructor; the XmlNode constructor always assigns it
		/// through LoadPattern.
		/// </summary>
		public double[] BF_Pattern;		

		public double Vol = 0.5;		
		public double VolC;				

		/// <summary>
		/// BFM, PAM and SAM each hold the same set: an _Act flag, a pattern array and five doubles
		/// (_MF, _MFC, _MD, _MDC, _PS), all starting at false or 0.
		/// </summary>
		public bool BFM_Act;			
		public double[] BFM_Pattern;	
		public double BFM_MF;			
		public double BFM_MFC;			
		public double BFM_MD;			
		public double BFM_MDC;			
		public double BFM_PS;			

		public bool PAM_Act;			
		public double[] PAM_Pattern;	
		public double PAM_MF;			
		public double PAM_MFC;			
		public double PAM_MD;			
		public double PAM_MDC;			
		public double PAM_PS;			

		public bool SAM_Act;			
		public double[] SAM_Pattern;	
		public double SAM_MF;			
		public double SAM_MFC;			
		public double SAM_MD;			
		public double SAM_MDC;			
		public double SAM_PS;			

		/// <summary>
		/// Pattern fields stay null here, so saving and reloading such a sub-track yields the
		/// patterns LoadPattern builds for a missing element rather than null.
		/// </summary>
		public SubTrack()
		{
		}
		/// <summary>
		/// Copies field by field.
		/// </summary>
		public SubTrack(SubTrack source)
		{
			// Numbers and flags are copied by value, but the four pattern arrays are assigned by
			// reference, so both sub-tracks share them and writing an entry through one changes
			// the other.
			BF = source.BF;
			BF_Pattern = source.BF_Pattern;
			BFC = source.BFC;
			TAtt = source.TAtt;
			TOff = source.TOff;
			TOn = source.TOn;
			Vol = source.Vol;
			VolC = source.VolC;

			BFM_Act = source.BFM_Act;
			BFM_MD = source.BFM_MD;
			BFM_MDC = source.BFM_MDC;
			BFM_MF = source.BFM_MF;
			BFM_MFC = source.BFM_MFC;
			BFM_Pattern = source.BFM_Pattern;
			BFM_PS = source.BFM_PS;

			PAM_Act = source.PAM_Act;
			PAM_MD = source.PAM_MD;
			PAM_MDC = source.PAM_MDC;
			PAM_MF = source.PAM_MF;
			PAM_MFC = source.PAM_MFC;
			PAM_Pattern = source.PAM_Pattern;
			PAM_PS = source.PAM_PS;

			SAM_Act = source.SAM_Act;
			SAM_MD = source.SAM_MD;
			SAM_MDC = source.SAM_MDC;
			SAM_MF = source.SAM_MF;
			SAM_MFC = source.SAM_MFC;
			SAM_Pattern = source.SAM_Pattern;
			SAM_PS = source.SAM_PS;
		}
		/// <summary>
		/// A missing element keeps the field default; a present element must carry a V attribute,
		/// and values are parsed with the invariant culture (a decimal point), as GetNode writes them.
		/// </summary>
		public SubTrack(System.Xml.XmlNode node)
		{
			// For example <BF V="440.5"/> sets BF to 440.5 whatever the current culture; with no
			// BF child, BF keeps 600.
			if(null != node["BF"])
				BF = Double.Parse(node["BF"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			// Patterns are assigned even when their element is absent, since LoadPattern turns
			// null into a fresh sine; after this constructor a pattern is null only when its
			// element named an unknown Type.
			BF_Pattern = LoadPattern(node["BF_Pattern"]);
			if(null != node["BFC"])
				BFC = Double.Parse(node["BFC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);

			if(null != node["TAtt"])
				TAtt = Double.Parse(node["TAtt"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["TOff"])
				TOff = Double.Parse(node["TOff"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["TOn"])
				TOn = Double.Parse(node["TOn"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);

			if(null != node["Vol"])
				Vol = Double.Parse(node["Vol"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["VolC"])
				VolC = Double.Parse(node["VolC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);

			// Boolean.Parse accepts True or False in any letter case, which covers the text
			// bool.ToString writes in GetNode; other text throws FormatException.
			if(null != node["BFM_Act"])
				BFM_Act = Boolean.Parse(node["BFM_Act"].Attributes["V"].InnerText);
			if(null != node["BFM_MD"])
				BFM_MD = Double.Parse(node["BFM_MD"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["BFM_MDC"])
				BFM_MDC = Double.Parse(node["BFM_MDC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["BFM_MF"])
				BFM_MF = Double.Parse(node["BFM_MF"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["BFM_MFC"])
				BFM_MFC = Double.Parse(node["BFM_MFC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			BFM_Pattern = LoadPattern(node["BFM_Pattern"]);
			if(null != node["BFM_PS"])
				BFM_PS = Double.Parse(node["BFM_PS"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);

			if(null != node["PAM_Act"])
				PAM_Act = Boolean.Parse(node["PAM_Act"].Attributes["V"].InnerText);
			if(null != node["PAM_MD"])
				PAM_MD = Double.Parse(node["PAM_MD"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["PAM_MDC"])
				PAM_MDC = Double.Parse(node["PAM_MDC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["PAM_MF"])
				PAM_MF = Double.Parse(node["PAM_MF"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["PAM_MFC"])
				PAM_MFC = Double.Parse(node["PAM_MFC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			PAM_Pattern = LoadPattern(node["PAM_Pattern"]);
			if(null != node["PAM_PS"])
				PAM_PS = Double.Parse(node["PAM_PS"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);

			if(null != node["SAM_Act"])
				SAM_Act = Boolean.Parse(node["SAM_Act"].Attributes["V"].InnerText);
			if(null != node["SAM_MD"])
				SAM_MD = Double.Parse(node["SAM_MD"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["SAM_MDC"])
				SAM_MDC = Double.Parse(node["SAM_MDC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["SAM_MF"])
				SAM_MF = Double.Parse(node["SAM_MF"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			if(null != node["SAM_MFC"])
				SAM_MFC = Double.Parse(node["SAM_MFC"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
			SAM_Pattern = LoadPattern(node["SAM_Pattern"]);
			if(null != node["SAM_PS"])
				SAM_PS = Double.Parse(node["SAM_PS"].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Load a pattern from an XML node.  There are several predefined patterns that are encoded
		/// with types.  Otherwise the patterns are stored directly.
		/// </summary>
		/// <param name="node">Pattern node, or null for the default sine pattern</param>
		/// <returns>The pattern values</returns>
		private double[] LoadPattern(System.Xml.XmlNode node)
		{
			// A missing element yields the sine shape, the same kind PatternNode omits on save.
			if(null == node)
			{
				SoundPattern sp = new SoundPattern(null, 360, 0d, 1d);
				sp.SetAsSine();
				return sp.Pattern;
			}

			// Length is required and parsed as ushort, so it must be 0 to 65535; a missing
			// attribute or out-of-range text throws here.
			ushort len = ushort.Parse(node.Attributes["Length"].InnerText);
			// With a Type attribute the shape is rebuilt at the saved Length and any child
			// elements are ignored.
			if(null != node.Attributes["Type"])
			{
				string type = node.Attributes["Type"].InnerText;
				// Type names are compared exactly and case-sensitively, matching the strings
				// PatternNode writes.
				if("Square" == type)
				{
					// Each typed shape is built with 0 and 0.1 as its last two arguments, the same
					// values PatternNode uses when matching it.
					SoundPattern sp = new SoundPattern(null, len, 0d, 0.1);
					sp.SetAsSquare();
					return sp.Pattern;
				}
				else if("Saw" == type)
				{
					SoundPattern sp = new SoundPattern(null, len, 0d, 0.1);
					sp.SetAsSaw();
					return sp.Pattern;
				}
				else if("BiPolar" == type)
				{
					SoundPattern sp = new SoundPattern(null, len, 0d, 0.1);
					sp.SetAsBiPolar();
					return sp.Pattern;
				}
				else if("UniPolar" == type)
				{
					SoundPattern sp = new SoundPattern(null, len, 0d, 0.1);
					sp.SetAsUniPolar();
					return sp.Pattern;
				}
				else
				{
					// An unrecognised Type gives a null pattern rather than an error, and that
					// null is kept in the field.
					return null;
				}
			}
			else
			{
				// Process a specialized pattern
				double[] pattern = new double[len];
				for(ushort q=0; q<node.ChildNodes.Count; q++)
				{
					pattern[int.Parse(node.ChildNodes[q].Attributes["I"].InnerText)] = 
						double.Parse(node.ChildNodes[q].Attributes["V"].InnerText, CultureInfo.InvariantCulture);
				}
				return pattern;
			}
		}

		/// <summary>
		/// Returns null when the pattern equals the built-in sine, so the element is left out and
		/// LoadPattern rebuilds the sine on load. A sub-track without the pattern (made by the
		/// parameterless constructor, or loaded with an unknown pattern type) saves so too.
		/// </summary>
		private System.Xml.XmlNode PatternNode(string PatternName, double[] Pattern_Value)
		{
			// A null pattern writes nothing, the same result as a sine match below.
			if(null == Pattern_Value)
				return null;
			SoundPattern sp;
			// The element is made in a throwaway document; GetNode imports it into its own with
			// ImportNode before appending, since a node can only be appended within the document
			// that owns it.
			XmlDocument doc = new XmlDocument();
			XmlNode nd = doc.CreateElement(PatternName);
			// Length is taken from the array itself, while each built-in comparison below builds
			// its shape with 360.
			XmlNode attr = nd.Attributes.Append(doc.CreateAttribute("Length"));
			attr.InnerText = Pattern_Value.Length.ToString();
			XmlNode node;

			// Check for pre-defined patterns
			sp = new SoundPattern(null, 360, 0d, 0.1);
			sp.SetAsSine();
			if(sp.Equals(Pattern_Value))
			{
				return null;
			}

			sp = new SoundPattern(null, 360, 0d, 0.1);
			sp.SetAsSquare();
			if(sp.Equals(Pattern_Value))
			{
				attr = nd.Attributes.Append(doc.CreateAttribute("Type"));
				attr.InnerText = "Square";
			}
			else
			{
				sp = new SoundPattern(null, 360, 0d, 0.1);
				sp.SetAsSaw();
				if(sp.Equals(Pattern_Value))
				{
					attr = nd.Attributes.Append(doc.CreateAttribute("Type"));
					attr.InnerText = "Saw";
				}
				else
				{
					sp = new SoundPattern(null, 360, 0d, 0.1);
					sp.SetAsBiPolar();
					if(sp.Equals(Pattern_Value))
					{
						attr = nd.Attributes.Append(doc.CreateAttribute("Type"));
						attr.InnerText = "BiPolar";
					}
					else
					{
						sp = new SoundPattern(null, 360, 0d, 0.1);
						sp.SetAsUniPolar();
						if(sp.Equals(Pattern_Value))
						{
							attr = nd.Attributes.Append(doc.CreateAttribute("Type"));
							attr.InnerText = "UniPolar";						
						}
						else
						{
							for(int q=0; q<Pattern_Value.Length; q++)
							{
								node = nd.AppendChild(doc.CreateElement("P"));
								XmlNode idx = node.Attributes.Append(doc.CreateAttribute("I"));
							
								idx.InnerText = q.ToString();
								idx = node.Attributes.Append(doc.CreateAttribute("V"));
								idx.InnerText = Pattern_Value[q].ToString(CultureInfo.InvariantCulture);
							}
						}
					}
				}
			}
			// Built-in matches return the element with Length and Type and no children.
			return nd;
		}

		/// <summary>
		/// Save the SubTrack in XML format.
		/// </summary>
		/// <returns>The SubTrack node</returns>
		public XmlNode GetNode()
		{
			// The returned element belongs to this local document, so a caller must import it into
			// its own document before appending it.
			XmlDocument doc = new XmlDocument();
			XmlNode nd = doc.CreateElement("Subtrack");
			XmlNode node;
			XmlNode attr;

			// Each value is written only when it differs from its initializer, compared exactly;
			// e.g. Vol 0.5 writes no Vol element and reloads as 0.5 from the default, while Vol
			// 0.6 writes <Vol V="0.6"/>.
			if(TOn != 0.1)
			{
				node = nd.AppendChild(doc.CreateElement("TOn"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				// Written with the invariant culture, matching the Double.Parse used when loading, so a
				// track saved under one culture loads under another.
				attr.InnerText = TOn.ToString(CultureInfo.InvariantCulture);
			}
			if(TOff != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("TOff"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = TOff.ToString(CultureInfo.InvariantCulture);
			}
			if(TAtt != 0.1)
			{
				node = nd.AppendChild(doc.CreateElement("TAtt"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = TAtt.ToString(CultureInfo.InvariantCulture);
			}
			if(BF != 600)
			{
				node = nd.AppendChild(doc.CreateElement("BF"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BF.ToString(CultureInfo.InvariantCulture);
			}
			if(BFC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("BFC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BFC.ToString(CultureInfo.InvariantCulture);
			}
			// Pattern elements sit between the scalar ones, but order does not matter on load
			// because the constructor looks each child up by name.
			XmlNode patternNode = PatternNode("BF_Pattern", BF_Pattern);
			if(null != patternNode)
			{
				nd.AppendChild(doc.ImportNode(patternNode, true));
			}
			if(Vol != 0.5)
			{
				node = nd.AppendChild(doc.CreateElement("Vol"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = Vol.ToString(CultureInfo.InvariantCulture);
			}
			if(VolC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("VolC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = VolC.ToString(CultureInfo.InvariantCulture);
			}
			// Flags are written only when true, so a missing _Act element loads as false.
			if(BFM_Act)
			{
				node = nd.AppendChild(doc.CreateElement("BFM_Act"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BFM_Act.ToString();
			}
			patternNode = PatternNode("BFM_Pattern", BFM_Pattern);
			if(null != patternNode)
			{
				nd.AppendChild(doc.ImportNode(patternNode, true));
			}
			if(BFM_MF != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("BFM_MF"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BFM_MF.ToString(CultureInfo.InvariantCulture);
			}
			if(BFM_MFC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("BFM_MFC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BFM_MFC.ToString(CultureInfo.InvariantCulture);
			}
			if(BFM_MD != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("BFM_MD"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BFM_MD.ToString(CultureInfo.InvariantCulture);
			}
			if(BFM_MDC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("BFM_MDC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BFM_MDC.ToString(CultureInfo.InvariantCulture);
			}
			if(BFM_PS != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("BFM_PS"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = BFM_PS.ToString(CultureInfo.InvariantCulture);
			}
			if(PAM_Act)
			{
				node = nd.AppendChild(doc.CreateElement("PAM_Act"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = PAM_Act.ToString();
			}
			patternNode = PatternNode("PAM_Pattern", this.PAM_Pattern);
			if(null != patternNode)
			{
				nd.AppendChild(doc.ImportNode(patternNode, true));
			}
			if(PAM_MF != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("PAM_MF"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = PAM_MF.ToString(CultureInfo.InvariantCulture);
			}
			if(PAM_MFC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("PAM_MFC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = PAM_MFC.ToString(CultureInfo.InvariantCulture);
			}
			if(PAM_MD != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("PAM_MD"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = PAM_MD.ToString(CultureInfo.InvariantCulture);
			}
			if(PAM_MDC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("PAM_MDC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = PAM_MDC.ToString(CultureInfo.InvariantCulture);
			}
			if(PAM_PS != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("PAM_PS"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = PAM_PS.ToString(CultureInfo.InvariantCulture);
			}
			if(SAM_Act)
			{
				node = nd.AppendChild(doc.CreateElement("SAM_Act"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = SAM_Act.ToString();
			}
			patternNode = PatternNode("SAM_Pattern", this.SAM_Pattern);
			if(null != patternNode)
			{
				nd.AppendChild(doc.ImportNode(patternNode, true));
			}
			if(SAM_MF != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("SAM_MF"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = SAM_MF.ToString(CultureInfo.InvariantCulture);
			}
			if(SAM_MFC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("SAM_MFC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = SAM_MFC.ToString(CultureInfo.InvariantCulture);
			}
			if(SAM_MD != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("SAM_MD"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = SAM_MD.ToString(CultureInfo.InvariantCulture);
			}
			if(SAM_MDC != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("SAM_MDC"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = SAM_MDC.ToString(CultureInfo.InvariantCulture);
			}
			if(SAM_PS != 0.0)
			{
				node = nd.AppendChild(doc.CreateElement("SAM_PS"));
				attr = node.Attributes.Append(doc.CreateAttribute("V"));
				attr.InnerText = SAM_PS.ToString(CultureInfo.InvariantCulture);
			}
			return nd;
		}
	}
}
