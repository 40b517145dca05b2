/*
 * Packs course, subject and course-line XML documents into per-platform zip packages and helps
 * derive the urls those documents hold. Each Export method clones the XML, rewrites absolute and
 * bundle urls in the copy, and adds every referenced file through the three-argument AddZipFile.
 * That method chooses the archive folders, and the four-argument AddZipFile adds each archive key
 * only once. The rewritten XML is saved to disk and added at the archive root, and then the
 * archive is saved. The thread-static key list is the only shared state, so each export must
 * create it before its first add and drop it when done.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;
using DG.Tweening;
using Ionic.Zip;
using System;
using System.Text;

namespace ModuleCourse
{
	/// <summary>
	/// 课程编辑工具类
	/// </summary>
	public  class CourseEditingUtility
	{
		
		/// <summary>
		/// Archive keys already added during the current export, lowercased. Each Export method
		/// creates it before adding files and sets it to null at the end, so the four-argument
		/// AddZipFile only works while an export is running. Each thread has its own, as library
		/// exports run on worker threads beside the main thread's.
		/// </summary>
		[ThreadStatic]
		private static List<string> pathInArchiveKeyList;
		//防止打包中有重复资源名导致错误


		/// <summary>
		/// 将课程以cpk格式打包
		/// </summary>
		/// <param name="coursePath">课程文件存储绝对路径</param>
		/// <param name="courseXmlDoc">课程XMLDocument 对象</param>
		/// <param name="targetType">课程打包目标平台</param>
		/// <param name="prefix">相对路径前缀</param>
		internal  static  void ExportCourse(string coursePath,XmlDocument courseXmlDoc,PlatformType targetType,string prefix="",string iconPath="")
		{
			//兼容路径不正确的情况  ,克隆副本
			XmlDocument xmlDoc = new XmlDocument();
			// Works on a copy made from InnerXml, so rewriting urls and adding the prefix
			// attribute leave the caller's document as it was.
			xmlDoc.LoadXml(courseXmlDoc.InnerXml);
			// The root must be a course element: when prefix is empty, the SetAttribute call below
			// dereferences it.
			XmlElement  courseElement= xmlDoc.SelectSingleNode("course")as XmlElement;

			// An empty prefix marks the package with prefix="true", and TransRelativePath then
			// builds urls that start at the "<name>Srcs" folder instead of under prefix.
			if (string.IsNullOrEmpty(prefix))
			{
				courseElement.SetAttribute("prefix","true");
			}

            // For example, "D:\a\Bio.course" with Android gives "D:\a\Bio.cpkAn", the file that
            // zip.Save writes at the end.
            string packagePath = GetCPKName(coursePath, targetType);
			// "D:\a\Bio.course" gives "D:\a\BioSrcs". AddZipFile resolves relative urls against
			// this folder's parent, and the XML is saved into this folder, so the folder has to
			// exist already: StreamWriter does not create directories.
			string srcFolderPath = coursePath.Replace(".course", "Srcs");
            using (ZipFile zip = new ZipFile(packagePath,Encoding.Default))
            {
				// The key list has to exist before the first AddZipFile below. Resources are added
				// in document order, so when two urls map to the same archive key, the first one
				// wins.
				pathInArchiveKeyList = new List<string>();
				foreach (XmlNode node in xmlDoc.SelectNodes("course/content/chapter/subject/src"))
				{
					if ((node as XmlElement).HasAttribute("url"))
					{
                        // The original url is kept and passed to AddZipFile, so the file is read
                        // from where it sits now while only the XML copy gets the rewritten url.
                        string _srcUrl = node.Attributes["url"].Value;

                        //兼容路径不正确的情况
                        if (_srcUrl.Contains(":"))
                        {
                            // A colon marks an absolute path. For example, "E:\lib\pic.png" in
                            // "D:\a\Bio.course" with an empty prefix becomes "BioSrcs\pic.png",
                            // which is the folder AddZipFile packs absolute files into.
                            node.Attributes["url"].Value = TransRelativePath(coursePath, _srcUrl,targetType,prefix);
                        }
                        else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
                        {
                            // A relative bundle url names its Windows copy; for Android and WebGL only that
                            // platform's copy is packed, so the url names it instead.
                            node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
                        }
                        //文件添加到压缩包
                        AddZipFile(zip, srcFolderPath, _srcUrl, targetType);

                    }
				}
				// Course-line resources get the same rewrite and packing as the subject resources
				// above, and they share the same key list, so a file used in both places is packed
				// once.
				foreach (XmlNode node in xmlDoc.SelectNodes("course/courseLines/courseLine/src"))
				{
					if ((node as XmlElement).HasAttribute("url"))
					{
                        string _srcUrl = node.Attributes["url"].Value;

                        //兼容路径不正确的情况
                        if (_srcUrl.Contains(":"))
                        {
                            node.Attributes["url"].Value = TransRelativePath(coursePath, _srcUrl,targetType,prefix);
                        }
                        else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
                        {
                            // For example, "Model\Windows\m.struct" with Android becomes
                            // "Model\Android\m.struct", the folder AddZipFile packs for that
                            // target.
                            node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
                        }
                        //文件添加到压缩包
                        AddZipFile(zip, srcFolderPath, _srcUrl, targetType);

                    }
				}


				// The icon is used only when the path ends in ".png", compared case-sensitively,
				// and the file exists. It is copied beside the course file as "<name>.png",
				// overwriting any file already there, and added at the archive root.
				if (!string.IsNullOrEmpty(iconPath) && iconPath.EndsWith(".png") && System.IO.File.Exists(iconPath))
				{
					var _path = Path.Combine(Path.GetDirectoryName(coursePath), Path.GetFileNameWithoutExtension(coursePath) + ".png");

					System.IO.File.Copy(iconPath, _path,true);
					zip.AddFile(_path,"");
				}

				// The XML copy is written into the Srcs folder under the course file's own name,
				// replacing any file of that name, and is then added at the archive root.
				string xmlPath = Path.Combine(srcFolderPath, Path.GetFileName(coursePath));

				SaveXML(xmlDoc, xmlPath);
				//将"课程文件"加入压缩包
				zip.AddFile(xmlPath,"");
				// Dropped before Save, so any AddZipFile call after this point on the same thread
				// would fail. If an exception leaves the list set, the next export on this thread
				// replaces it.
				pathInArchiveKeyList.Clear();
				pathInArchiveKeyList = null;

				//打包
				zip.Save();
			}


		}

        /// <summary>
        /// Builds a package name from the file's extension plus a platform suffix. For example,
        /// "D:\a\Bio.course" gives "D:\a\Bio.cpkWin" for Windows, "D:\a\Bio.cpkAn" for Android and
        /// "D:\a\Bio.cpkWeb" for WebGL, the names the Export methods write. An unrecognised
        /// extension gets no package extension, only the platform suffix.
        /// </summary>
        internal static string GetPackageName(string mainFilePath, PlatformType platformType)
        {
            var directoryName = Path.GetDirectoryName(mainFilePath);

			string packagePath = Path.Combine(directoryName, Path.GetFileNameWithoutExtension(mainFilePath));

            // Lowercased, so ".COURSE" also maps to ".cpk". The Get*Name helpers differ: they
            // replace the extension text case-sensitively.
            switch (Path.GetExtension(mainFilePath).ToLower())
            {

                case ".course":
                    packagePath+= ".cpk";
					break;
				case ".courseline":
					packagePath+=".clpk";
					break;
				case ".subject":
					packagePath+=".spk";
					break;
				default:
					break;
			}

            // Any other platform value gets no suffix, so "Bio.course" yields "Bio.cpk".
            switch (platformType)
            {
                case PlatformType.Windows:
                    return packagePath + "Win";

                case PlatformType.Android:
                    return packagePath + "An";

                case PlatformType.WebGL:
                    return packagePath + "Web";

                default:
                    return packagePath??"";

			}
        }


		/// <summary>
		/// 将课程从Lib打包
		/// </summary>
		internal static void ExportCourseFromLib(string coursePath,string srcRootFolderPath, XmlDocument courseXmlDoc, PlatformType targetType, string prefix = "", string iconPath = "")
		{
			//兼容路径不正确的情况  ,克隆副本
			XmlDocument xmlDoc = new XmlDocument();
			// The same steps as ExportCourse, except that relative urls resolve against the parent
			// of srcRootFolderPath and the rewritten XML is saved into that folder rather than
			// into "<name>Srcs".
			xmlDoc.LoadXml(courseXmlDoc.InnerXml);
			XmlElement courseElement = xmlDoc.SelectSingleNode("course") as XmlElement;

			if (string.IsNullOrEmpty(prefix))
			{
				courseElement.SetAttribute("prefix", "true");
			}

			string packagePath = GetCPKName(coursePath, targetType);

			using (ZipFile zip = new ZipFile(packagePath, Encoding.Default))
			{
				pathInArchiveKeyList = new List<string>();
				foreach (XmlNode node in xmlDoc.SelectNodes("course/content/chapter/subject/src"))
				{
					if ((node as XmlElement).HasAttribute("url"))
					{
						string _srcUrl = node.Attributes["url"].Value;

						//兼容路径不正确的情况
						if (_srcUrl.Contains(":"))
						{
							node.Attributes["url"].Value = TransRelativePath(coursePath, _srcUrl, targetType, prefix);
						}
						else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
						{
							node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
						}
						//文件添加到压缩包
						AddZipFile(zip, srcRootFolderPath, _srcUrl, targetType);

					}
				}
				foreach (XmlNode node in xmlDoc.SelectNodes("course/courseLines/courseLine/src"))
				{
					if ((node as XmlElement).HasAttribute("url"))
					{
						string _srcUrl = node.Attributes["url"].Value;

						//兼容路径不正确的情况
						if (_srcUrl.Contains(":"))
						{
							node.Attributes["url"].Value = TransRelativePath(coursePath, _srcUrl, targetType, prefix);
						}
						else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
						{
							node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
						}
						//文件添加到压缩包
						AddZipFile(zip, srcRootFolderPath, _srcUrl, targetType);

					}
				}

				if (!string.IsNullOrEmpty(iconPath) && iconPath.EndsWith(".png") && File.Exists(iconPath))
				{

					var _path = Path.Combine(Path.GetDirectoryName(coursePath), Path.GetFileNameWithoutExtension(coursePath) + ".png");
					File.Copy(iconPath, _path, true);
					zip.AddFile(_path, "");
				}


				// Saving here overwrites any file with the course's name inside the library folder
				// before the file is zipped.
				string xmlPath = Path.Combine(srcRootFolderPath, Path.GetFileName(coursePath));

				SaveXML(xmlDoc, xmlPath);
				//将"课程文件"加入压缩包
				zip.AddFile(xmlPath,"");
				pathInArchiveKeyList.Clear();
				pathInArchiveKeyList = null;

				//打包
				zip.Save();
			}
		}

		/// <summary>
		/// 将课程以spk格式打包
		/// </summary>
		/// <param name="subjectPath">课程文件存储绝对路径</param>
		/// <param name="subjectXmlDoc">课程XMLDocument 对象</param>
		/// <param name="targetType">课程打包目标平台</param>
		/// <param name="prefix">相对路径前缀</param>
		internal  static  void ExportSubject(string subjectPath,XmlDocument subjectXmlDoc,PlatformType targetType,string prefix="")
		{
			//兼容路径不正确的情况  ,克隆副本
			XmlDocument xmlDoc = new XmlDocument();
			// The root must be a subject element, because it is dereferenced when prefix is empty.
			xmlDoc.LoadXml(subjectXmlDoc.InnerXml);
			XmlElement  subjectElement= xmlDoc.SelectSingleNode("subject")as XmlElement;

			if (string.IsNullOrEmpty(prefix))
			{
				subjectElement.SetAttribute("prefix","true");
			}

            // For example, "D:\a\Cell.subject" with Windows gives "D:\a\Cell.spkWin".
            string packagePath = GetSPKName(subjectPath, targetType);

			// "D:\a\Cell.subject" gives "D:\a\CellSrcs", the base for relative urls and the folder
			// the XML is saved into.
			string srcFolderPath = subjectPath.Replace(".subject", "Srcs");
			using (ZipFile zip = new ZipFile(packagePath,Encoding.Default))
			{
				pathInArchiveKeyList = new List<string>();
				// Only the direct src children of the subject are packed, and unlike a course
				// export no icon is added.
				foreach (XmlNode node in xmlDoc.SelectNodes("subject/src"))
				{
					if ((node as XmlElement).HasAttribute("url"))
					{
                        string _srcUrl = node.Attributes["url"].Value;

                        //兼容路径不正确的情况
                        if (_srcUrl.Contains(":"))
                        {
                            node.Attributes["url"].Value = TransRelativePath(subjectPath, _srcUrl,targetType,prefix);
                        }
                        else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
                        {
                            node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
                        }
                        //文件添加到压缩包
                        AddZipFile(zip, srcFolderPath, _srcUrl, targetType);

                    }
				}

				// The rewritten subject XML goes into the Srcs folder and then to the archive
				// root.
				string xmlPath = Path.Combine(srcFolderPath, Path.GetFileName(subjectPath));
				SaveXML(xmlDoc, xmlPath);

				//将"课程文件"加入压缩包
				zip.AddFile(xmlPath,"");
				pathInArchiveKeyList.Clear();
				pathInArchiveKeyList = null;

				//打包
				zip.Save();
			}


		}
		/// <summary>
		/// 将课程从Lib存储中打包
		/// </summary>
		internal static void ExportSubjectFromLib(string subjectPath, string srcRootFolderPath, XmlDocument subjectXmlDoc, PlatformType targetType, string prefix = "")
		{
			//兼容路径不正确的情况  ,克隆副本
			XmlDocument xmlDoc = new XmlDocument();
			// Same as ExportSubject, but resources and the saved XML use srcRootFolderPath instead
			// of "<name>Srcs".
			xmlDoc.LoadXml(subjectXmlDoc.InnerXml);
			XmlElement subjectElement = xmlDoc.SelectSingleNode("subject") as XmlElement;

			if (string.IsNullOrEmpty(prefix))
			{
				subjectElement.SetAttribute("prefix", "true");
			}

			string packagePath = GetSPKName(subjectPath, targetType);
			using (ZipFile zip = new ZipFile(packagePath, Encoding.Default))
			{
				pathInArchiveKeyList = new List<string>();
				foreach (XmlNode node in xmlDoc.SelectNodes("subject/src"))
				{
					if ((node as XmlElement).HasAttribute("url"))
					{
						string _srcUrl = node.Attributes["url"].Value;

						//兼容路径不正确的情况
						if (_srcUrl.Contains(":"))
						{
							node.Attributes["url"].Value = TransRelativePath(subjectPath, _srcUrl, targetType, prefix);
						}
						else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
						{
							node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
						}
						//文件添加到压缩包
						AddZipFile(zip, srcRootFolderPath, _srcUrl, targetType);

					}
				}

				// The rewritten XML overwrites any file with the subject's name in the library
				// folder.
				string xmlPath = Path.Combine(srcRootFolderPath, Path.GetFileName(subjectPath));
				SaveXML(xmlDoc, xmlPath);

				//将"课程文件"加入压缩包
				zip.AddFile(xmlPath, "");
				pathInArchiveKeyList.Clear();
				pathInArchiveKeyList = null;

				//打包
				zip.Save();
			}
		}

		/// <summary>
		/// 将课程安装包以clpk格式打包
		/// </summary>
		/// <param name="courseLinePath">课程文件存储绝对路径</param>
		/// <param name="courseLineXmlDoc">课程XMLDocument 对象</param>
		/// <param name="targetType">课程打包目标平台</param>
		/// <param name="prefix">相对路径前缀</param>
		internal  static  void ExportCourseLine(string courseLinePath,XmlDocument courseLineXmlDoc,PlatformType targetType,string prefix="")
		{
			//兼容路径不正确的情况  ,克隆副本
			XmlDocument xmlLineDoc = new XmlDocument();
			// The root must be a courseLine element, because it is dereferenced when prefix is
			// empty.
			xmlLineDoc.LoadXml(courseLineXmlDoc.InnerXml);
			XmlElement  courseLineElement= xmlLineDoc.SelectSingleNode("courseLine")as XmlElement;

			if (string.IsNullOrEmpty(prefix))
			{
				courseLineElement.SetAttribute("prefix","true");
			}

            // For example, "D:\a\L1.courseline" with WebGL gives "D:\a\L1.clpkWeb".
            string packagePath = GetCLPKName(courseLinePath, targetType);
            // The match is case-sensitive, so a path ending in ".CourseLine" keeps its name and no
            // Srcs folder is derived from it.
            string srcFolderPath = courseLinePath.Replace(".courseline", "Srcs");
            using (ZipFile zip = new ZipFile(packagePath,Encoding.Default))
            {
				pathInArchiveKeyList = new List<string>();
				foreach (XmlNode node in xmlLineDoc.SelectNodes("courseLine/src"))
				{
					if ((node as XmlElement).HasAttribute("url"))
					{
                        string _srcUrl = node.Attributes["url"].Value;

                        //兼容路径不正确的情况
                        if (_srcUrl.Contains(":"))
                        {
                            node.Attributes["url"].Value = TransRelativePath(courseLinePath, _srcUrl,targetType,prefix);
                        }
                        else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
                        {
                            node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
                        }
                        //文件添加到压缩包
                        AddZipFile(zip, srcFolderPath, _srcUrl, targetType);

                    }
				}

				// The rewritten course-line XML is saved into the Srcs folder and then added at
				// the archive root.
				string xmlPath = Path.Combine(srcFolderPath, Path.GetFileName(courseLinePath));
				SaveXML(xmlLineDoc, xmlPath);

				//将"课程文件"加入压缩包
				zip.AddFile(xmlPath,"");
				pathInArchiveKeyList.Clear();
				pathInArchiveKeyList = null;
				//打包
				zip.Save();
				zip.Dispose();
			}
		}

		/// <summary>
		/// 将从资源库文件夹中将课程安装包以clpk格式打包
		/// </summary>
		/// <param name="courseLinePath">课程文件存储绝对路径</param>
		/// <param name="courseLineXmlDoc">课程XMLDocument 对象</param>
		/// <param name="targetType">课程打包目标平台</param>
		/// <param name="prefix">相对路径前缀</param>
		internal  static  void ExportCourseLineFromLib(string courseLinePath,string srcRootFolderPath,XmlDocument courseLineXmlDoc,PlatformType targetType,string prefix="")
		{
			//兼容路径不正确的情况  ,克隆副本
			XmlDocument xmlDoc = new XmlDocument();
			// Same as ExportCourseLine, but resources resolve against the parent of
			// srcRootFolderPath and the XML is saved into that folder.
			xmlDoc.LoadXml(courseLineXmlDoc.InnerXml);
			XmlElement  courseLineElement= xmlDoc.SelectSingleNode("courseLine")as XmlElement;

			if (string.IsNullOrEmpty(prefix))
			{
				courseLineElement.SetAttribute("prefix","true");
			}

            string packagePath = GetCLPKName(courseLinePath, targetType);

				using (ZipFile zip = new ZipFile(packagePath,Encoding.Default))
				{
					pathInArchiveKeyList = new List<string>();
					foreach (XmlNode node in xmlDoc.SelectNodes("courseLine/src"))
					{
						if ((node as XmlElement).HasAttribute("url"))
						{
                            string _srcUrl = node.Attributes["url"].Value;

                            //兼容路径不正确的情况
                            if (_srcUrl.Contains(":"))
                            {
                                node.Attributes["url"].Value = TransRelativePath(courseLinePath, _srcUrl,targetType,prefix);
                            }
                            else if (IsBundleSrc(_srcUrl) && (targetType == PlatformType.Android || targetType == PlatformType.WebGL))
                            {
                                node.Attributes["url"].Value = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(_srcUrl)), targetType.ToString(), Path.GetFileName(_srcUrl));
                            }
                            //文件添加到压缩包
                            AddZipFile(zip, srcRootFolderPath, _srcUrl, targetType);

                        }
					}

					// Saving here overwrites any file with the course line's name in the library
					// folder.
					string xmlPath = Path.Combine(srcRootFolderPath, Path.GetFileName(courseLinePath));
					SaveXML(xmlDoc, xmlPath);

				//将"课程文件"加入压缩包
				zip.AddFile(xmlPath,"");
				pathInArchiveKeyList.Clear();
				pathInArchiveKeyList = null;

				//打包
				zip.Save();
				}
		}




		/// <summary>
		/// 添加文件到压缩包
		/// </summary>
		/// <param name="zip">一个压缩包</param>
		/// <param name="srcFolderPath">与课程文件同名的文件夹路径</param>
		/// <param name="_url">XML文件内部的Url</param>
		/// <param name="target">打包目标平台</param>
        private static void AddZipFile(ZipFile zip,string srcFolderPath, string _url, PlatformType target)
        {

            // This method decides where each referenced file goes in the archive. Bundle urls pack
            // the target platform's copy together with the files shared in the bundle folder,
            // while other files are packed singly. A missing file only shows a tip, and the export
            // goes on without that file.
            string _path = "";
            string _filePathInArchive = "";
            string _pathKeyInArchive = "";
            if (IsBundleSrc(_url))
            {
                // For an absolute bundle url, only the named file's existence is checked. The
                // other platform copies are taken from beside it without being checked.
                if (_url.Contains(":"))
                {
                    if (File.Exists(_url))
                    {
                        // Two levels up from the file is the bundle folder. For example,
                        // "E:\lib\Model\Windows\m.struct" gives "E:\lib\Model".
                        string _bundleFolderPath = Path.GetDirectoryName(Path.GetDirectoryName(_url));
                        string[] _platforms;
                        // A known target packs only its own copy. Any other platform value packs
                        // all three copies.
                        switch (target)
                        {
                            case PlatformType.Android:
                                _platforms = new string[] { "Android" };
                                break;

                            case PlatformType.WebGL:
                                _platforms = new string[] { "WebGL" };
                                break;

                            case PlatformType.Windows:
                                _platforms = new string[] { "Windows" };
                                break;

                            default:
                                _platforms = new string[] { "Android", "WebGL", "Windows" };
                                break;
                        }

                        foreach (var _strPlatform in _platforms)
                        {
                            _path = Path.Combine(_bundleFolderPath, _strPlatform, Path.GetFileName(_url));
                            // For zip "D:\a\Bio.cpkAn", this gives "BioSrcs\Model\Android", the
                            // same path TransRelativePath writes into the XML when the prefix is
                            // empty.
                            _filePathInArchive = Path.Combine(Path.GetFileNameWithoutExtension(zip.Name) + "Srcs", Path.GetFileName(_bundleFolderPath), _strPlatform);
                            _pathKeyInArchive = Path.Combine(_filePathInArchive, Path.GetFileName(_url));
                            AddZipFile(zip, _path, _filePathInArchive, _pathKeyInArchive);
                        }


                        // Path.Combine returns the rooted second part unchanged, so this lists the
                        // files directly inside the bundle folder but not its platform subfolders.
                        // Those shared files go to "BioSrcs\Model".
                        foreach (var file in new DirectoryInfo(Path.Combine(new DirectoryInfo(srcFolderPath).Parent.FullName, _bundleFolderPath)).GetFiles())
                        {
                            var _sharedFilePath = Path.Combine(new DirectoryInfo(srcFolderPath).Parent.FullName, _bundleFolderPath, file.Name);

                            var _filePathInArchive2 = Path.Combine(Path.GetFileNameWithoutExtension(zip.Name) + "Srcs", Path.GetFileName(_bundleFolderPath));
                            var _pathKeyInArchive2 = Path.Combine(_filePathInArchive2, Path.GetFileName(_sharedFilePath));
                            if (string.IsNullOrEmpty(_filePathInArchive2))
                            { Debug.Log(_path + "文件不存在"); }
                            else
                            {
                                AddZipFile(zip, _sharedFilePath, _filePathInArchive2, _pathKeyInArchive2);
                            }
                        }
                    }
                    else
                    {
                        TipsWinManager.Instance.ShowTips("打包失败，包含不存在的资源路径：" + _url);
                    }

                }
                else
                {
                    // A relative url resolves against the parent of srcFolderPath. For example,
                    // "BioSrcs\Model\Windows\m.struct" with "D:\a\BioSrcs" gives
                    // "D:\a\BioSrcs\Model\Windows\m.struct".
                    var _path2 = Path.Combine(new DirectoryInfo(srcFolderPath).Parent.FullName, _url);
                    if (File.Exists(_path2))
                    {
                        // For the url above this is "BioSrcs\Model", which is still relative to
                        // the Srcs parent.
                        string _bundleFolderPath = Path.GetDirectoryName(Path.GetDirectoryName(_url));
                        string[] _platforms;
                        switch (target)
                        {
                            case PlatformType.Android:
                                _platforms = new string[] { "Android" };
                                break;

                            case PlatformType.WebGL:
                                _platforms = new string[] { "WebGL" };
                                break;

                            case PlatformType.Windows:
                                _platforms = new string[] { "Windows" };
                                break;

                            default:
                                _platforms = new string[] { "Android", "WebGL", "Windows" };
                                break;
                        }

                        foreach (var _strPlatform in _platforms)
                        {
                            // _url is reassigned on each pass, but its file name does not change,
                            // so later passes still build the right platform path.
                            _url = Path.Combine(_bundleFolderPath, _strPlatform, Path.GetFileName(_url));
                            _path = Path.Combine(new DirectoryInfo(srcFolderPath).Parent.FullName, _url);
                            // Relative urls keep their own layout in the archive. For example, the
                            // Android copy goes to "BioSrcs\Model\Android", which matches the url
                            // that Export rewrote.
                            _filePathInArchive = Path.GetDirectoryName(_url);
                            _pathKeyInArchive = Path.Combine(_filePathInArchive, Path.GetFileName(_url));
                            AddZipFile(zip, _path, _filePathInArchive, _pathKeyInArchive);
                        }



                        foreach (var file in new DirectoryInfo(Path.Combine(new DirectoryInfo(srcFolderPath).Parent.FullName, _bundleFolderPath)).GetFiles())
                        {
                            var _sharedFilePath = Path.Combine(new DirectoryInfo(srcFolderPath).Parent.FullName, _bundleFolderPath, file.Name);

                            // Shared files sit in the bundle folder itself, for example
                            // "BioSrcs\Model\m.dat".
                            var _filePathInArchive2 = _bundleFolderPath;
                            var _pathKeyInArchive2 = Path.Combine(_filePathInArchive2, Path.GetFileName(_sharedFilePath));

                            // A url with only one folder level, such as "Windows\m.struct", gives
                            // an empty bundle folder. The loop then lists the Srcs parent's own
                            // files, and each one is logged instead of added.
                            if (string.IsNullOrEmpty(_filePathInArchive2))
                            { Debug.Log(_path + "文件不存在"); }
                            else
                            {
                                AddZipFile(zip, _sharedFilePath, _filePathInArchive2, _pathKeyInArchive2);

                            }
                        }

                    }
                    else
                    {
                        TipsWinManager.Instance.ShowTips("打包失败，包含不存在的资源路径（相对于库文件夹" + srcFolderPath + "）：" + _url);
                    }
                }
            }
            //文件类型是通用型
            else
            {

				// For a non-bundle file, the same colon test used by the Export methods separates
				// absolute paths from relative ones.
				if(_url.Contains(":"))
				{
					//需要去掉绝对地址
					if (!File.Exists(_url))
					{
						TipsWinManager.Instance.ShowTips("打包失败，包含不存在的资源路径：" + _url);
						return;
					}
					_path = _url;
					// Absolute files are packed flat into "<zip name>Srcs". This matches
					// TransRelativePath, which keeps only the file name.
					_filePathInArchive =   Path.GetFileNameWithoutExtension(zip.Name)+"Srcs";
				}
				else
				{
					// Relative files resolve against the parent of the Srcs or library folder.
					_path =Path.Combine(new DirectoryInfo(srcFolderPath).Parent.FullName, _url);
                    if (!File.Exists(_path))
                    {
                        TipsWinManager.Instance.ShowTips("打包失败，包含不存在的资源路径（相对于库文件夹" + srcFolderPath + "）：" + _url);
                        return;
                    }

                    // The url's own folder becomes the archive folder. For example,
                    // "BioSrcs\img\p.png" goes to "BioSrcs\img".
                    _filePathInArchive = Path.GetDirectoryName(_url);
				}


                // The key is the archive folder plus the file name, for example "BioSrcs\p.png".
                // The four-argument overload deduplicates on this key.
                _pathKeyInArchive = Path.Combine(_filePathInArchive, Path.GetFileName(_url));
                AddZipFile(zip, _path, _filePathInArchive, _pathKeyInArchive);
            }


        }


		/// <summary>
		/// Every caller passes a file path and a key that end in the same file name, so the key
		/// matches the entry that AddFile creates.
		/// </summary>
		private  static void AddZipFile(ZipFile zip,string _filePath,string _pathInArchive,string _pathKeyInArchive)
        {
			// 临时添加，检测相同路径问题
			_pathKeyInArchive = _pathKeyInArchive.ToLower();
			// Keys are compared after lowercasing, so "Img\A.png" and "img\a.png" count as one
			// entry. The first file is packed and any later one is only logged.
			if (!pathInArchiveKeyList.Contains(_pathKeyInArchive))
			{
				// The entry is stored in the given archive folder under the file's own name.
				zip.AddFile(_filePath, _pathInArchive);
				pathInArchiveKeyList.Add(_pathKeyInArchive);
			}
			else
			{
				Debug.Log(_pathKeyInArchive + "文件已经存在");
			}
		}


        /// <summary>
        /// 将文件的url 转化为相对路径
        /// </summary>
        /// <param name="coursePath"></param>
        /// <param name="srcAbsolutPath"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        private static string TransRelativePath(string coursePath, string srcAbsolutPath,PlatformType target, string prefix = "")
        {
            // The platform folder named in rewritten bundle urls. Any value other than Android or
            // WebGL falls to Windows.
            string _platform = "Windows";
            switch (target)
            {
                case PlatformType.Android:
                case PlatformType.WebGL:
                    _platform = target.ToString();
                    break;
                default:
                case PlatformType.Windows:
                    _platform = "Windows";
                    break;
            }


            // With an empty prefix, urls start at "<name>Srcs", the folder AddZipFile uses for
            // absolute files.
            if (string.IsNullOrEmpty(prefix))
            {
               
                //设置文件以内部相对路径为标准

                //兼容路径不正确的情况
                if (IsBundleSrc(srcAbsolutPath))
                {
                    // For example, "D:\a\Bio.course" with "E:\lib\Model\Windows\m.struct" and
                    // Android gives "BioSrcs\Model\Android\m.struct". Directory.Parent.Name is the
                    // bundle folder's name, here "Model".
                    return Path.Combine(Path.GetFileNameWithoutExtension(coursePath) + "Srcs", new FileInfo(srcAbsolutPath).Directory.Parent.Name, _platform, Path.GetFileName(srcAbsolutPath));

                }
                else
                {
                    return Path.Combine(Path.GetFileNameWithoutExtension(coursePath) + "Srcs", Path.GetFileName(srcAbsolutPath));
                }
            }
            else
            {
                //兼容路径不正确的情况
                if (IsBundleSrc(srcAbsolutPath))
                {
                    // With prefix "P", the same inputs give
                    // "P\Bio\BioSrcs\Model\Android\m.struct", and "E:\lib\pic.png" gives
                    // "P\Bio\BioSrcs\pic.png".
                    return Path.Combine(prefix, Path.GetFileNameWithoutExtension(coursePath),
                                        Path.GetFileNameWithoutExtension(coursePath) + "Srcs",
                                        new FileInfo(srcAbsolutPath).Directory.Parent.Name,
                                        _platform,
                                        Path.GetFileName(srcAbsolutPath));
                }
                else
                {
                    return Path.Combine(prefix, Path.GetFileNameWithoutExtension(coursePath),
                                        Path.GetFileNameWithoutExtension(coursePath) + "Srcs",
                                        Path.GetFileName(srcAbsolutPath));

                }
            }

        }

        /// <summary>
        /// This replaces every ".course" in the path, matching case, and only a known platform gets
        /// a suffix. "D:\a\Bio.course" gives "D:\a\Bio.cpkWin" for Windows and "D:\a\Bio.cpk" for
        /// any other value.
        /// </summary>
        private static string GetCPKName(string coursePath, PlatformType targetType)
        {
            switch (targetType)
            {
                case PlatformType.Android:
                    return coursePath.Replace(".course", ".cpkAn");

                case PlatformType.WebGL:
                    return coursePath.Replace(".course", ".cpkWeb");

                case PlatformType.Windows:
                    return coursePath.Replace(".course", ".cpkWin");

                default:
                    return coursePath.Replace(".course", ".cpk");
            }
        }
        /// <summary>
        /// Same scheme for subjects: ".subject" becomes ".spkAn", ".spkWeb", ".spkWin" or ".spk".
        /// </summary>
        private static string GetSPKName(string subjectPath, PlatformType targetType)
        {
            switch (targetType)
            {
                case PlatformType.Android:
                    return subjectPath.Replace(".subject", ".spkAn");

                case PlatformType.WebGL:
                    return subjectPath.Replace(".subject", ".spkWeb");

                case PlatformType.Windows:
                    return subjectPath.Replace(".subject", ".spkWin");

                default:
                    return subjectPath.Replace(".subject", ".spk");
            }
        }
        /// <summary>
        /// Same scheme for course lines: ".courseline" becomes ".clpkAn", ".clpkWeb", ".clpkWin" or
        /// ".clpk".
        /// </summary>
        private static string GetCLPKName(string courseLinePath, PlatformType targetType)
        {
            switch (targetType)
            {
                case PlatformType.Android:
                    return courseLinePath.Replace(".courseline", ".clpkAn");

                case PlatformType.WebGL:
                    return courseLinePath.Replace(".courseline", ".clpkWeb");

                case PlatformType.Windows:
                    return courseLinePath.Replace(".courseline", ".clpkWin");

                default:
                    return courseLinePath.Replace(".courseline", ".clpk");
            }
        }

        /// <summary>
        /// 安心存储XMlDocument 为XML文件
        /// </summary>
        internal static void SaveXML(XmlDocument willSaveXmlDoc,string xmlPath, Action _actionAfterSaving = null)
        {
            // false overwrites any existing file, and UTF8Encoding(false) writes UTF-8 without a
            // byte-order mark.
            StreamWriter streamWriter = new StreamWriter(xmlPath, false, new UTF8Encoding(false));
            willSaveXmlDoc.Save(streamWriter);
            streamWriter.Dispose();
            streamWriter.Close();
            Debug.Log("文件已保存到：" + xmlPath);
            // The callback runs on the calling thread, only after the file has been written.
            if (_actionAfterSaving != null)
            {
                _actionAfterSaving();
            }
        }

		/// <summary>
		/// Exact and case-sensitive, so "m.STRUCT" is not a bundle. These are the same nine
		/// extensions that GetBundleSrcUrlByDirector looks for and that IsSrc accepts as bracket
		/// suffixes.
		/// </summary>
		private static bool IsBundleSrc(string _path)
		{
			//Bundle文件类型
			switch (Path.GetExtension(_path))
			{
				case ".tfw":
				case ".sani":
				case ".iani":
				case ".interani":
				case ".struct":
				case ".gtf":
				case ".cuss":
				case ".cuso":
				case ".kmap":
					return true;

				default:
					return false;
			}
		}


		/// <summary>
		/// 得到资源路径名称 以相对路径为标准
		/// </summary>
		/// <param name="oriSrc"></param>
		/// <returns></returns>
		public static string GetChapterPath(string oriSrc)
		{
			// Returns the input unchanged.
			return oriSrc;
		}

		/// <summary>
		/// 通过文件得到资源相对地址
		/// </summary>
		/// <param name="srcFolderPath"></param>
		/// <param name="fi"></param>
		/// <returns></returns>
		public static string GetGeneralSrcUrlByFile(System.String srcFolderPath, FileInfo fi)
		{
			// A file inside srcFolderPath gets a url relative to that folder's parent. For
			// example, "D:\a\BioSrcs\img\p.png" under "D:\a\BioSrcs" gives "BioSrcs\img\p.png",
			// the form AddZipFile resolves. Any other file keeps its full path, which contains a
			// colon and is treated as absolute.
			string _srcUrl;
			//包含根目录的路径，则肯定是Lib文件夹，则需要加载全部2017-7-18
			if (fi.FullName.StartsWith(srcFolderPath))
			{
				//添加程序源文件
				_srcUrl = fi.FullName.Remove(0, Path.GetDirectoryName(srcFolderPath).Length + 1);
			}
			else
			{
				//添加软件内部资源，比如按钮图标资源
				_srcUrl = fi.FullName;
			}


			return _srcUrl;
		}


        /// <summary>
        /// 通过目录得到Bundle资源的相对地址
        /// </summary>
        /// <param name="srcFolderPath"></param>
        /// <param name="di"></param>
        /// <returns></returns>
        public static string GetBundleSrcUrlByDirector(System.String srcFolderPath, DirectoryInfo di)
		{
			// With no bundle-typed file under "Windows", the folder's own url is returned.
			string _srcUrl = di.FullName;
			//包含根目录的路径，则肯定是Lib文件夹，则需要加载全部2017-7-18
			if (di.FullName.StartsWith(srcFolderPath))
			{
				
				//添加程序源文件
				_srcUrl = di.FullName.Remove(0, Path.GetDirectoryName(srcFolderPath).Length + 1);
				// The block after this if runs in both cases, so a folder outside srcFolderPath
				// keeps its full path as the base.
				Debug.Log("程序内部的资源添加，直接减去根目录即可"+di.FullName+"---"+Application.streamingAssetsPath);
			}
			{
				//还是得挑选出结构文件来
				DirectoryInfo[] dirs = di.GetDirectories("Windows");
                
				// Only the "Windows" subfolder is searched, so the url always names the Windows
				// copy. Export rewrites it for Android and WebGL.
				if (dirs != null && dirs.Length > 0)
				{
					FileInfo[] files = dirs[0].GetFiles();
					if (files != null && files.Length != 0)
					{
						// The first bundle-typed file in GetFiles order is taken. For example,
						// "D:\a\BioSrcs\Model" gives "BioSrcs\Model/Windows/m.struct", with mixed
						// separators.
						for (int i = 0; i < files.Length; i++)
						{
							//特殊后缀，用于区分此地址类型
							if (files[i].Extension == ".struct" || files[i].Extension == ".sani" || files[i].Extension == ".iani" || files[i].Extension == ".interani" || files[i].Extension == ".tfw" || files[i].Extension == ".gtf" || files[i].Extension == ".cuss" || files[i].Extension == ".cuso" || files[i].Extension == ".kmap")
							{
								_srcUrl = _srcUrl + "/Windows/" + files[i].Name;
								break;
							}
						}

					}
					else
					{
						UnityEngine.Debug.Log("Bundle文件地址不合法，Windows文件夹下不存在文件");
					}
				}
				else
				{
					UnityEngine.Debug.Log("Bundle文件地址不合法，bundle文件夹下根本不存在Windows文件夹");
				}
			}
			return _srcUrl;
		}


		/// <summary>
		/// 是否是可用文件
		/// </summary>
		/// <param name="_fullUrl"></param>
		/// <returns></returns>
		public static bool IsSrc(string _fullUrl)
		{
			//用后缀名判断是否是可用文件
			if (Path.GetFileName(_fullUrl).Contains("."))
			{

				// Lowercased before matching, so ".PNG" counts, unlike the exact match in
				// IsBundleSrc.
				switch (Path.GetExtension(_fullUrl).ToLower())
				{
					case ".txt":
					case ".tfppt":
					case ".mp4":
					case ".avi":
					case ".jpg":
					case ".jpeg":
					case ".png":
					case ".pics":

					case ".struct":
					case ".iani":
					case ".interani":
					case ".sani":
					case ".tfw":
					case ".cuss":
					case ".cuso":
					case ".gtf":
					case ".kmap":
					case ".qzx":
					case ".qzlib":

					case ".doc":
					case ".docx":
					case ".ppt":
					case ".pptx":
					case ".xls":
					case ".xlsx":
					case ".exe":
						return true;
					default:
						return false;
				}
			}
			else
			{
				// A name without a dot counts only with a bracketed bundle suffix, such as
				// "Model[struct]". "a.b[struct]" has a dot, so its extension ".b[struct]" fails
				// the switch above.
				if (_fullUrl.EndsWith("[struct]") || _fullUrl.EndsWith("[iani]") || _fullUrl.EndsWith("[interani]") || _fullUrl.EndsWith("[sani]") || _fullUrl.EndsWith("[tfw]") || _fullUrl.EndsWith("[cuss]") || _fullUrl.EndsWith("[cuso]") || _fullUrl.EndsWith("[gtf]") || _fullUrl.EndsWith("[kmap]"))
				{
					return true;
				}
			}
			// Reached by a dotless name that has none of the bracket suffixes.
			return false;

		}

		/// <summary>
		/// 与前一项交换位置（课程线、课程线资源的上移）
		/// </summary>
		internal static void ReverseItemWithPreOne<T>(T item, List<T> list)
		{
			// IndexOf finds the first equal item. An index of 0, or -1 when the item is absent,
			// only logs a message.
			int i = list.IndexOf(item);
			if (i > 0)
			{
				// Reversing two elements swaps them. For example, [A,B,C] with C at index 2
				// becomes [A,C,B].
				list.Reverse(i - 1, 2);
			}
			else
			{
				Debug.Log("不能在向上移动了");
			}
		}

		/// <summary>
		/// 与后一项交换位置（课程线、课程线资源的下移）
		/// </summary>
		internal static void ReverseItemWithNextOne<T>(T item, List<T> list)
		{
			int i = list.IndexOf(item);
			// Valid indexes run from 0 to Count-2. The last item, or an item not in the list, is
			// left where it is and only logged.
			if (i >= 0 && i < list.Count - 1)
			{
				list.Reverse(i, 2);
			}
			else
			{
				Debug.Log("不能在向下移动了");
			}
		}

		/// <summary>
		/// 是否能删除资源文件（系统资源是不可改变）
		/// </summary>
		/// <param name="src"></param>
		/// <returns></returns>
		public static bool CanDelete(TFEditableSource src)
		{
			//目前可以删除
			return true;
		}
	}
}
