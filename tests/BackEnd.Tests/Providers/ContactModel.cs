using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BackEnd.Tests.Providers
  {
  // POCO classes, as a user writes them for a POCODataContext and a POCODataSource.
  public class Contact
    {
    public int Id { get; set; }
    [StringLength (30)]
    public string Name { get; set; }
    public DateTime? Born { get; set; }
    public string Code { get { return "C" + Id; } }
    [Browsable (false)]
    public string Password { get; set; }
    }
  }
