/*
 * Represents one resource entry and writes it out as a src XML element. It belongs either to a
 * subject or to a course line: the matching constructor records that parent and appends the source
 * to the parent's sources list. GetXmlNode walks up from the parent to find which XmlDocument
 * creates the element.
 */
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace ModuleCourse
{
    //可编辑资源
    public class TFEditableSource
    {
        internal string id;
        internal string name;
        internal string url;
        internal string para;
        internal bool sys;
        internal TFEditableSubject parentSubject;
        internal TFEditableCourseLine parentCourseLine;

        private RectTransform myRectTra;

        /// <summary>
        /// 由XML转为实体类时使用
        /// </summary>
        public TFEditableSource()
        {
        }

        /// <summary>
        /// 输入参数，
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_name"></param>
        /// <param name="_url"></param>
        /// <param name="_para"></param>
        /// <param name="isSystem"></param>
        /// <param name="_parentSubject"></param>
        public TFEditableSource(string _id, string _name, string _url, string _para, bool isSystem,
            TFEditableSubject _parentSubject)
        {
            id = _id;
            name = _name;
            url = _url;
            para = _para;
            sys = isSystem;
            parentSubject = _parentSubject;
            // Adding to the parent's list here means the parent argument cannot be null; the same
            // holds for the course-line constructor.
            parentSubject.sources.Add(this);
        }

        public TFEditableSource(string _id, string _name, string _url, string _para, bool isSystem,
            TFEditableCourseLine _parentCourseline)
        {
            id = _id;
            name = _name;
            url = _url;
            para = _para;
            sys = isSystem;
            parentCourseLine = _parentCourseline;
            parentCourseLine.sources.Add(this);
        }

        /// <summary>
        /// 返回当前对象的xml节点
        /// </summary>
        /// <returns></returns>
        public XmlElement GetXmlNode()
        {
            XmlElement xmlE;
            // The subject parent is checked first. One of the two parents must be set before this
            // is called, since the else branch reads parentCourseLine, which the parameterless
            // constructor leaves unset.
            if (parentSubject != null)
            {
                // A subject inside a chapter uses the document of that chapter's course, which
                // must then be set; a subject without a chapter uses its own document.
                if (parentSubject.parentChapter != null)
                    xmlE = parentSubject.parentChapter.parentCourse.xDoc.CreateElement("src");
                else
                    xmlE = parentSubject.xDoc.CreateElement("src");
            }
            else
            {
                if (parentCourseLine.parentCourse != null)
                    xmlE = parentCourseLine.parentCourse.xDoc.CreateElement("src");
                else
                    xmlE = parentCourseLine.xDoc.CreateElement("src");
            }

            xmlE.SetAttribute("id", id);
            xmlE.SetAttribute("name", name);
            xmlE.SetAttribute("url", url);
            xmlE.SetAttribute("para", para);
            // thumbnail is written as an empty attribute for every source.
            xmlE.SetAttribute("thumbnail", "");
            // bool.ToString gives "True" or "False", so code reading sys back must accept that
            // casing.
            xmlE.SetAttribute("sys", sys.ToString());

            return xmlE;
        }
    }
}
