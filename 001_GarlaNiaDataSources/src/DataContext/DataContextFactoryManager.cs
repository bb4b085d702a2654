/*
 * Lets the application supply delegates that create and release data contexts, otherwise
 * constructing them by reflection and disposing them.
 */
using System;
using System.Data.SqlClient;
using GarlaNia.DataSources.DataContext;

namespace GarlaNia.DataSources.DataContext
{
  public static class DataContextFactoryManager
  {
    #region Fields
    public delegate Object CreateDataContextEventHandler(Type pContextType);
    public static CreateDataContextEventHandler CreateDataContext;

    public delegate bool ReleaseDataContextEventHandler(Object pDataContext);
    public static ReleaseDataContextEventHandler ReleaseDataContext;
    #endregion

    #region Methods
    public static Object OnCreate(Type pContextType)
    {
      // An assigned handler fully replaces the default; Activator.CreateInstance needs a public
      // parameterless constructor.
      if (CreateDataContext != null)
        return CreateDataContext(pContextType);

      // Create an instance using the Type.
      Object lInst = Activator.CreateInstance(pContextType);
      return lInst;
    }

    public static bool OnRelease(Object pDataContext)
    {
      // Null counts as released without calling the handler.
      if (pDataContext == null)
        return true;

      if (ReleaseDataContext != null)
        return ReleaseDataContext(pDataContext);

      // Non-disposable contexts are left alone yet still reported as released.
      IDisposable lDataContext = pDataContext as IDisposable;
      if (lDataContext != null)
        lDataContext.Dispose();
      return true;
    }
    #endregion
  }
}
