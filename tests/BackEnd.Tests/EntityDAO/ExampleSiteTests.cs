/*
 * Drives the running example site over HTTP the way a browser does: first a GET, then postbacks
 * that send back the page's hidden fields with an event target and argument. Each step passes the
 * page returned by the previous request into the next one, so the steps must run in order.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace BackEnd.Tests.EntityDAO
  {
  /// <summary>
  /// The library's example as test.sh starts it (001_GarlaNiaDataSources/example/start.sh, its URL in
  /// run/example/url), used as a browser does: GETs and the page's postbacks.
  /// </summary>
  public class ExampleSiteTests
    {
    /// <summary>
    /// Read when the class loads, so the URL file must exist before any test in this class runs.
    /// </summary>
    private static readonly string Url = File.ReadAllText (Path.Combine (ExampleDomain.ExampleDir, "../../run/example/url")).Trim ();

    private static string Request (string pPath, string pPage = null, string pTarget = null, string pArgument = "", params string[] pFields)
      {
      using (WebClient lClient = new WebClient ())
        {
        if (pPage == null) return lClient.DownloadString (Url + pPath);
        NameValueCollection lForm = new NameValueCollection ();
        // Copying every hidden input, view state included, makes the postback look as if it came
        // from the last page. The values are HTML-decoded because the markup encodes them.
        foreach (Match lHidden in Regex.Matches (pPage, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
          lForm[lHidden.Groups[1].Value] = WebUtility.HtmlDecode (lHidden.Groups[2].Value);
        lForm["__EVENTTARGET"] = pTarget;
        lForm["__EVENTARGUMENT"] = pArgument;
        for (int i = 0; i < pFields.Length; i += 2) lForm[pFields[i]] = pFields[i + 1];
        return Encoding.UTF8.GetString (lClient.UploadValues (Url + pPath, lForm));
        }
      }

    /// <summary>The grid's rows as "Name Price;...".</summary>
    private static string Rows (string pPage)
      {
      // Matches rows whose first cell is a number and takes the second and fourth cells: a row 7,
      // Awl, Test…, 2.5 gives "Awl 2.5".
      return String.Join (";", Regex.Matches (pPage, "<td>\\d+</td><td>([^<]*)</td><td>[^<]*</td><td>([^<]*)</td>").Cast<Match> ().Select (m => m.Groups[1].Value + " " + m.Groups[2].Value));
      }

    [Fact]
    public void ThePageListsPagesFiltersSortsAddsEditsAndDeletesRows ()
      {
      Assert.Contains ("Page$2", Request (""));
      // Rows of a category of their own, so the shipped rows stay as they are.
      string lCategory = "Test" + DateTime.Now.Ticks;
      string lPath = "Default.aspx?category=" + lCategory;
      string lPage = Request (lPath);
      // Fills the insert form's three fields and fires its button. The second post starts from the
      // page the first one returned.
      lPage = Request (lPath, lPage, "NewProduct$ctl04", "", "NewProduct$ctl01", "Awl", "NewProduct$ctl02", lCategory, "NewProduct$ctl03", "2.5");
      lPage = Request (lPath, lPage, "NewProduct$ctl04", "", "NewProduct$ctl01", "Bit", "NewProduct$ctl02", lCategory, "NewProduct$ctl03", "1.5");
      Assert.Equal ("Awl 2.5;Bit 1.5", Rows (lPage));
      lPage = Request (lPath, lPage, "ProductsGrid", "Sort$Price");
      Assert.Equal ("Bit 1.5;Awl 2.5", Rows (lPage));
      lPage = Request (lPath, lPage, "ProductsGrid", "Edit$0");
      // Edit$0 opened Bit, the first row by price, so the posted fields turn it into Drill bit at
      // 3.
      lPage = Request (lPath, lPage, "ProductsGrid$ctl02$ctl00", "", "ProductsGrid$ctl02$ctl03", "Drill bit", "ProductsGrid$ctl02$ctl04", lCategory, "ProductsGrid$ctl02$ctl05", "3");
      Assert.Contains ("Update done: Drill bit", lPage);
      Assert.Equal ("Awl 2.5;Drill bit 3", Rows (lPage));
      // Each delete takes the current first row, so two deletes of row 0 clear both test rows.
      lPage = Request (lPath, lPage, "ProductsGrid", "Delete$0");
      lPage = Request (lPath, lPage, "ProductsGrid", "Delete$0");
      Assert.Equal ("", Rows (lPage));
      }
    }
  }
