using System;
using System.ComponentModel;

namespace GarlaNia.DataSources.Attributes {
  /// <summary>
  /// Key lists are comma-delimited property names; ThisKey and OtherKey are paired by position.
  /// </summary>
  [AttributeUsage(AttributeTargets.Property)]
  public class AssociationDbInfoAttribute : Attribute {
    public AssociationDbInfoAttribute() {
    }
    /// <summary>
    /// Unnamed association; Name stays null.
    /// </summary>
    public AssociationDbInfoAttribute(String pThisKey, String pOtherKey) {
      ThisKey = pThisKey;
      OtherKey = pOtherKey;
    }
    /// <summary>
    /// Name lets one relationship be told apart when two entities share more than one association.
    /// </summary>
    public AssociationDbInfoAttribute(String pName, String pThisKey, String pOtherKey) {
      Name = pName;
      ThisKey = pThisKey;
      OtherKey = pOtherKey;
    }

    /// <summary>
    /// When non-blank, this gives a name to the relationship for documentation purposes.
    /// Because there could be more than one relationship between two entities, or one 
    /// side of the relationship needs more correct names for use in code, or more correct
    /// names to avoid ambiguity with other relationships, it gives you a way to attach
    /// a name.
    /// </summary>
    [Description("Optional. Lets you attach a name that documents this attribute and lets you search for its POCOEntityAssociationProvider by name.")]
    public string Name { get; set; }

    /// <summary>
    /// This lists the property names of the key in this entity. 
    /// That is, the foreign key as seen on the other side.
    /// </summary>
    /// <remarks>It correlates to the keys attached to the other entity in OtherKeys.</remarks>
    [Description("One or more property names that hold keys associated with the other table. When there are multiple items, use a comma delimited list. This is not assigned on a many-to-one relationship.")]
    public string ThisKey { get; set; }

    /// <summary>
    /// This lists the property names of the key in the other entity.
    /// That is, the foreign key of this relationship. 
    /// </summary>
    /// <remarks>It correlates to the keys attached to this entity in ThisKeys.</remarks>
    [Description("One or more property names that hold keys associated with this table. When there are multiple items, use a comma delimited list. This is not assigned on a one-to-many relationship.  It may not be assigned on the foreign key of a one-to-one relationship.")]
    public string OtherKey { get; set; }
  }
}
