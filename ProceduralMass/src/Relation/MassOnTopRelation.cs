/*
 * Saves an on-top relation between two shapes as an XML element and loads it back. Loading links
 * the stored shape IDs to shapes the building already holds.
 */
using ProceduralMass.Mass;
using ProceduralMass.Utility;
using System;
using System.Linq;
using System.Xml;

namespace ProceduralMass.Relation
{
	public class MassOnTopRelation : MassRelation
	{
		protected internal override XmlNode Save( XmlDocument xmlDoc )
		{
			var node = xmlDoc.CreateElement( "OnTopRelation" );
			node.SetAttribute( xmlDoc, "Shape1ID", Shape1.ID );
			node.SetAttribute( xmlDoc, "Shape2ID", Shape2.ID );
			node.SetAttribute( xmlDoc, "Valid", Valid );
			node.SetAttribute( xmlDoc, "Enabled", Enabled );
			return node;
		}

		protected override void LoadInternal( XmlNode xmlNode, MassBuilding building )
		{
			if ( xmlNode.Name != "OnTopRelation" ) throw new FormatException();
			// First throws if no shape has the stored ID, so the building's shapes must be loaded
			// before its relations.
			Shape1 = building.Shapes.First( shape => shape.ID == xmlNode.GetAttributeInt( "Shape1ID" ) );
			Shape2 = building.Shapes.First( shape => shape.ID == xmlNode.GetAttributeInt( "Shape2ID" ) );
			Valid = xmlNode.GetAttributeBool( "Valid" );
			Enabled = xmlNode.GetAttributeBool( "Enabled" );
		}
	}
}
