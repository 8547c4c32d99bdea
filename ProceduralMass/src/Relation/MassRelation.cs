/*
 * Base for relations between two building shapes. Load picks the subclass from the XML element
 * name, then has that subclass read its own fields; Save writes them back.
 */
using ProceduralMass.Mass;
using System;
using System.Xml;
using ProceduralMass.Utility;

namespace ProceduralMass.Relation
{
	public abstract class MassRelation
	{
		internal static MassRelation Load( XmlNode xmlNode, MassBuilding building )
		{
			MassRelation relation;
			if ( xmlNode.Name == "NeighborRelation" ) relation = new MassNeighborRelation();
			else if ( xmlNode.Name == "OnTopRelation" ) relation = new MassOnTopRelation();
			else throw new FormatException();
			relation.LoadInternal( xmlNode, building );
			return relation;
		}

		protected internal abstract XmlNode Save( XmlDocument xmlDoc );
		protected abstract void LoadInternal( XmlNode xmlNode, MassBuilding building );


		public MassShape Shape1 { get; set; }
		public MassShape Shape2 { get; set; }
		public bool Valid { get; set; }
		public bool Enabled { get; set; }

		protected MassRelation() { }
	}
}
