using System.IO;
using System.Reflection;
using System;

namespace SelbeRia.ZALVOVAN.Utilities
{
  /// <summary>
  /// Utility class for calculating folders.
  /// </summary>
	public sealed class Context
	{
		/// <summary>
		/// returns the name of the Assembly, without dll.
		/// </summary>
		/// <returns>Name of the assembly</returns>
		public static string ExecutingAssemblyName
		{ 
			// GetExecutingAssembly is the assembly holding this code, not the host exe. The Name
			// has no ".dll".
			get 
			{ 
				Assembly currAssembly = Assembly.GetExecutingAssembly();
				AssemblyName currAssemblyName = currAssembly.GetName(false);
				return currAssemblyName.Name;
			}
		}

    /// <summary>
    /// Returns the full path of the Assembly, including extension.
    /// </summary>
		public static string ExecutingAssemblyFullPath
		{ 
			get 
			{ 
				Assembly currAssembly = Assembly.GetExecutingAssembly();
				AssemblyName currAssemblyName = currAssembly.GetName(false);
				string assemblyFileFullPath = currAssemblyName.CodeBase;

				if (assemblyFileFullPath.StartsWith("file:///"))
				{
					assemblyFileFullPath = assemblyFileFullPath.Substring(8);
				}

				else if (assemblyFileFullPath.StartsWith("file:\\\\\\"))
				{
					assemblyFileFullPath = assemblyFileFullPath.Substring(8);
				}
				return assemblyFileFullPath;
			}
		}

		/// <summary>
		/// Returns the folder where the executing dll resides
		/// </summary>
    public static string ExecutingAssemblyFolderName
		{ 
			get 
			{ 
				string assemblyFileFullPath = ExecutingAssemblyFullPath;
				// DirectoryName has no trailing backslash except at a drive root such as "C:\", so
				// it is only added when missing.
				string folder = new FileInfo(assemblyFileFullPath).DirectoryName;
				if (!(folder.EndsWith("\\")))
				{
					folder += "\\";
				}
				return folder;
			}
		}

		/// <summary>
		/// Adds a slash at the end of the supplied folder name.
		/// </summary>
    public static string FixFolderName(string folderName)
		{
			if (!(folderName.EndsWith("\\")))
			{
				folderName += @"\";
			}
		  return folderName;
		}

		/// <summary>
		/// If relative will make this path absolute.
		/// </summary>
    public static string MakeAbsoluteFolderName(string possiblyRelativeFolderName)
    {
			// Only a leading ".." or "." is resolved, against the assembly folder. Any other
			// input, absolute paths included, comes back unchanged.
			if ((possiblyRelativeFolderName.StartsWith("..")))
			{
				if (String.Compare(possiblyRelativeFolderName, "..", true) == 0)
				{
					DirectoryInfo exeDir = new DirectoryInfo(ExecutingAssemblyFolderName);
					// ".." alone gives the parent folder. At a drive root Parent is null and this
					// throws NullReferenceException.
					possiblyRelativeFolderName = FixFolderName(exeDir.Parent.FullName);
				}
				else
				{
					DirectoryInfo exeDir = new DirectoryInfo(ExecutingAssemblyFolderName);
					possiblyRelativeFolderName = FixFolderName(FixFolderName(exeDir.Parent.FullName) + possiblyRelativeFolderName.Substring(3));
				}
			}
			else if ((possiblyRelativeFolderName.StartsWith(".")))
			{
				if (String.Compare(possiblyRelativeFolderName, ".", true) == 0)
				{
					possiblyRelativeFolderName = FixFolderName(ExecutingAssemblyFolderName);
				}
				else
				{
					// ".\Data" becomes the assembly folder plus "Data\".
					possiblyRelativeFolderName = FixFolderName(FixFolderName(ExecutingAssemblyFolderName)+ possiblyRelativeFolderName.Substring(2));
				}
			}

      return possiblyRelativeFolderName;
    }


    /// <summary>
		/// Returns the parent folder of the directory where is executing.
		/// </summary>
    public static string ExecutingAssemblyParentFolderName
		{ 
			get 
			{ 
				string folder = ExecutingAssemblyFolderName;
				DirectoryInfo exeDir = new DirectoryInfo(folder);
				// Parent is null when the assembly sits at a drive root, which throws here.
				folder = exeDir.Parent.FullName;
				if (!(folder.EndsWith("\\")))
				{
					folder += "\\";
				}
				return folder;
			}
		}

    /// <summary>
    /// Folder for the web service logs, beside the executing folder.
    /// </summary>
		public static string WebLogsFolder
		{
			// The web logs go in the parent folder, as a sibling of the assembly's own folder.
			get { return ExecutingAssemblyParentFolderName  + @"MyWebServiceLogs\" ; }
		}
	}
}
