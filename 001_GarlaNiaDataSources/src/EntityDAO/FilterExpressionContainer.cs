using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Expressions;
using GarlaNia.DataSources.Descriptors;

namespace GarlaNia.DataSources.EntityDAO {
  /// <summary>
  /// A simple serializable object that holds a reference to an EntityDAODataSource for when endusers apply a filter. 
  /// </summary>
  /// <remarks>
  /// This holds completely impartial code that does not require customization. It also provides the means to sort without using 
  /// the Sort control. This class is used with an EntityDAODataSource's QueryAndCreateParameters that sets its value for the
  /// "$user$filterexpressioncontainer" alias.
  /// 
  /// Partial Download Support: This this object is serialized to ViewState, it stored the UniqueID of the DataSource. When it is restored, it finds the DataSource 
  /// using Misc.GetFromUniqueID(). That method expects you to ensure that the context.Handler property and Response.UseMono flags are
  /// properly set. Therefore, you need to handle this when you offer Partial Download Support.
  /// </remarks>
  [Serializable]
  public class FilterExpressionContainer : ISerializable {

    /// <summary>
    /// Only fDataSourceUniqueID is serialized. After deserialization fDataSource is null until one
    /// of the lazy lookups resolves it.
    /// </summary>
    protected EntityDAODataSource fDataSource;
    private string fDataSourceUniqueID;
    private OrderByExpression fExtraOrderByExpression;

    /// <summary>
    /// Constructs the FilterExpressionContainer by specifying the DataSource that reflects. It extracts the UniqueID out of it
    /// and will use it to find the DataSource object whenever needed.
    /// </summary>
    /// <param name="pDataSource">The Entity Data Source. Required.</param>
    public FilterExpressionContainer(EntityDAODataSource pDataSource) {
      // pDataSource must not be null, since its UniqueID is read at once.
      fDataSource = pDataSource;
      fDataSourceUniqueID = pDataSource.UniqueID;
    }

    /// <summary>
    /// The Entity Data Source provided in the constructor.
    /// </summary>
    public EntityDAODataSource DataSource {
      get {
        return fDataSource;
      }
    }


    /// <summary>
    /// True when the DataSource property has one or more FilterExpressions from Dynamic Data. If none, then their are no filters and
    /// no found data.
    /// </summary>
    public bool HasFilterExpressions {
      get {
        if (fDataSource == null) {
          fDataSource = Misc.GetFromUniqueID(fDataSourceUniqueID);
        }
        return fDataSource.FilterExpressions.Count > 0;
      }
    }

    /// <summary>
    /// Wraps the pQueryGenerator object with the filters in the DataSource, returning the new filtered LINQ expression.
    /// </summary>
    /// <param name="pQueryGenerator">The object that represents the unfiltered LINQ expression. Required.</param>
    /// <returns>The LINQ expression filtered by the DataSource, how that is applied by the Where(), etc. methods.</returns>
    public virtual IQueryable GetQueryable(IQueryable pQueryGenerator) {
      if (fDataSource == null) {
        fDataSource = Misc.GetFromUniqueID(fDataSourceUniqueID);
      }
      // With no filter expressions the query comes back unchanged. That skips the extra sort added
      // by MergeSortExpression as well.
      if (fDataSource.FilterExpressions.Count > 0) {
        IQueryable vQuery = pQueryGenerator;
        // Filters apply in collection order, each wrapping the previous result.
        foreach (DataSourceExpression vFilter in fDataSource.FilterExpressions) {
          vQuery = vFilter.GetQueryable(vQuery);
        }
        // The extra sort goes last so it orders the already filtered rows.
        if (fExtraOrderByExpression != null) {
          vQuery = fExtraOrderByExpression.GetQueryable(vQuery);
        }
        return vQuery;
      }
      return pQueryGenerator;
    }

    /// <summary>
    /// Takes the sort expression from the control and incorporates it into the
    /// OrderByExpression found in the FilterExpressions, or adds a new one if not in FilterExpressions.
    /// </summary>
    /// <remarks>
    /// Sorting from the Sort control cannot take place in the Query, since the sorting could reference a column in a related entity. It
    /// must use DDs sorting method that automatically works.
    /// </remarks>
    /// <param name="pSortExpression">Comma delimited list of data fields, each optionally followed by ASC or DESC.</param>
    public virtual void MergeSortExpression(string pSortExpression) {
      if (string.IsNullOrEmpty(pSortExpression)) {
        return;
      }
      OrderByExpression vOBy = null;
      if (fDataSource == null) {
        fDataSource = Misc.GetFromUniqueID(fDataSourceUniqueID);
      }
      foreach (DataSourceExpression vExpression in fDataSource.FilterExpressions) {
        if (vExpression is OrderByExpression) {
          //Use the first found one. Dynamic Data does not monitor what the Sort control uses, so the Sort 
          //control and the Dynamic Filters both might want to use the same order by expression. The filter wins.
          vOBy = (OrderByExpression)vExpression;
          break;
        }
      }

      // Each comma-separated item is "field" or "field direction". For "Name DESC, City" this
      // yields Name descending, then City ascending. A suffix other than ASC or DESC leaves
      // Ascending. Remove keeps only the text before the first space.
      string[] vExpressions = pSortExpression.Split(',');
      foreach (string vExpression in vExpressions) {
        string vCleanedup = vExpression.Trim();
        int vIndex = vCleanedup.IndexOf(" ");
        SortDirection vDir = SortDirection.Ascending;
        if (vIndex > -1) {
          if (vCleanedup.EndsWith("DESC", StringComparison.InvariantCultureIgnoreCase)) {
            vDir = SortDirection.Descending;
          } else if (vCleanedup.EndsWith("ASC", StringComparison.InvariantCultureIgnoreCase)) {
            vDir = SortDirection.Ascending;
          }
          vCleanedup = vCleanedup.Remove(vIndex);
        }
        // The first field with no existing order-by creates one. It is kept only in
        // fExtraOrderByExpression, not added to FilterExpressions, and later fields become ThenBy
        // entries on it.
        if (vOBy == null) {
          if (fDataSource == null) {
            fDataSource = Misc.GetFromUniqueID(fDataSourceUniqueID);
          }
          //Create one for this filter to apply.
          vOBy = new OrderByExpression();
          fExtraOrderByExpression = vOBy;
          vOBy.DataField = vCleanedup;
          vOBy.Direction = vDir;
          vOBy.SetContext(fDataSource, HttpContext.Current, (IQueryableDataSource)fDataSource);

        } else if (vOBy.DataField.Equals(vCleanedup)) {
          vOBy.Direction = vDir;

        } else {
          // An existing ThenBy is updated in place, so repeated merges add no duplicates.
          ThenBy vScan = vOBy.ThenByExpressions.FirstOrDefault(p => p.DataField.Equals(vCleanedup));
          if (vScan == null) {
            vScan = new ThenBy();
            vScan.DataField = vCleanedup;
            vOBy.ThenByExpressions.Add(vScan);
          }
          vScan.Direction = vDir;
        }
      }
    }


    /// <summary>
    /// This constructor is needed for serialization. 
    /// </summary>
    /// <param name="pInfo">Serializable container. Required.</param>
    /// <param name="pContext">Streaming context. Required.</param>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    internal FilterExpressionContainer(SerializationInfo pInfo, StreamingContext pContext) {
      // Only the unique ID is restored. The extra sort order set by MergeSortExpression does not
      // survive serialization.
      fDataSourceUniqueID = pInfo.GetString("FEC_DSUID");
    }

    /// <summary>
    /// Serializes the state of the container.
    /// </summary>
    /// <param name="pInfo">Serializable container. Required.</param>
    /// <param name="pContext">Streaming context. Required.</param>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    void ISerializable.GetObjectData(SerializationInfo pInfo, StreamingContext pContext) {
      pInfo.AddValue("FEC_DSUID", fDataSourceUniqueID);
    }
    
  }
}
