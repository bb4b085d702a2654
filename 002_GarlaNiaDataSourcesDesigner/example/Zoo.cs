using System.ComponentModel;
using GarlaNia.DataSources.Attributes;
using GarlaNia.DataSources.DataContext;
using GarlaNia.DataSources.EntityDAO;

// The example's "web project": what a site that uses the library holds, two entities with their
// EntityDAOs, their DataContext and two plain classes. The wizard lists the entities and the
// context; the POCOTypeName list shows the plain classes.
namespace ZooExample
{
   [EntityDAOType(typeof(AnimalDAO))]
   [Description("An animal of the zoo.")]
   public class Animal
   {
      public int AnimalId { get; set; }
      public string Name { get; set; }
      public string Species { get; set; }
   }

   /// <summary>
   /// Inherits Select, SelectAll, SelectOne, Insert, Update and Delete.
   /// </summary>
   public class AnimalDAO : ADOEntityDAO<Animal>
   {
      public AnimalDAO(object pDataContext) : base(pDataContext) { }
   }

   [EntityDAOType(typeof(KeeperDAO))]
   [Description("A keeper, who looks after some animals.")]
   public class Keeper
   {
      public int KeeperId { get; set; }
      public string Name { get; set; }
   }

   public class KeeperDAO : ADOEntityDAO<Keeper>
   {
      public KeeperDAO(object pDataContext) : base(pDataContext) { }
   }

   /// <summary>
   /// The DataContext that owns the zoo's entities.
   /// </summary>
   public class ZooDataContext : BaseDAOStyleDataContext
   {
      public ZooDataContext() : base(typeof(Animal), typeof(Keeper)) { }
   }

   /// <summary>
   /// A plain class, such as a POCODataSource shows in a form.
   /// </summary>
   public class AnimalSearch
   {
      public string Species { get; set; }
      public int? MinimumAge { get; set; }
   }

   /// <summary>
   /// A plain class that registers itself with a POCODataContext.
   /// </summary>
   public class Feeding : IAutoRegisterWithPOCODataContext
   {
      public string Food { get; set; }
   }
}
