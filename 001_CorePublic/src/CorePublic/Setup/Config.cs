/*
 * Holds plugin-wide static settings: the project name and the assembly file name built from it,
 * the running assembly's version, a footer text that embeds that version, subcategory labels,
 * mutable flags with a shared string set, and a lookup from an author enum to name-and-email
 * records.
 */
using System.Net.WebSockets;
using System.Reflection;
using Grasshopper;
using Grasshopper.Kernel;
using RENLAVIA.CorePublic;

namespace RENLAVIA.CorePublic.Setup;

public static class ConfigCorePublic
{
  public static string ProjectName { get; } = "RENLAVIA";
  public static string PathsSource { get; set; } = "https://raw.githubusercontent.com/example-org/shared-config/main/internal/folders.csv";
  public static string FileName {
    get {
      // Recomputed on each read from the get-only ProjectName, giving RENLAVIA.gha.
      return ProjectName + ".gha";
    }
  }
  public static string AssemblyVersion {
    get {
      // Reads the version of the assembly containing this code each time it is called, formatted
      // by Version.ToString().
      return Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
  }
  public static string LINKSuffix(string additionalNotes = "")  {
    return "\n\n" +
    "[ Northwind Dashboards Plugin " + ConfigCorePublic.AssemblyVersion + "]\n\n" +
    "Use at own risk!\n\n" +
    "io.northwind.example\n" +
    "Copyright 2024: Northwind Studio\n\n" +
    additionalNotes;
  }
  public static string DashboardSuffix {
    get {
      // Same as LINKSuffix with no extra notes.
      return LINKSuffix("");
    }
  }
  public static class Subcategories{
    public static string Params {
      get {
        return "Params";
      }
    }
    public static string Dashboard {
      get {
        return "Dashboards";
      }
    }
  }
  public static bool IS_TEST_MODE { get; set; } = false;
  public static bool HasRun = false;
  /// <summary>
  /// Shared by every caller in the process; the HashSet silently ignores duplicate additions.
  /// </summary>
  public static HashSet<string> uniqueEntries = new HashSet<string>();
  public static bool IsLINK(){
    return true;
  }

  public enum Authors
  {
    Selnovik, Quasaren, Cydeza, Garvevel, Milaria
  }

  public static class AuthorLibrary
  {
    public record Author(string name, string email);
    public static Author Selnovik => new Author("Anna Berg", "ab@northwind.example");
    public static Author Quasaren => new Author("Jonas Lind", "jl@northwind.example");
    public static Author Cydeza => new Author("Erik Holm", "eh@northwind.example");
    public static Author Garvevel => new Author("Sara Dahl", "sd@northwind.example");
    public static Author Milaria => new Author("Omar Nasser", "omar.nasser@northwind.example");
    /// <summary>
    /// Each property builds a new record per access, but records compare by value. The discard arm
    /// handles values outside the declared members, such as a cast integer: (Authors)7 returns a
    /// record named "7" with an empty email.
    /// </summary>
    public static Author Get(Authors id) => id switch
    {
      Authors.Selnovik => Selnovik,
      Authors.Quasaren => Quasaren,
      Authors.Cydeza => Cydeza,
      Authors.Garvevel => Garvevel,
      Authors.Milaria => Milaria,
      _ => new Author(id.ToString(), string.Empty)
    };
  }
}
