/*
 * Holds one course line's fields and its sources and turns them into a courseLine XML element. A
 * line built with a parent course adds itself to that course's courseLines list and uses the
 * course's XmlDocument. Without a course, it needs its own document passed in.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace ModuleCourse
{
    public class TFEditableCourseLine
    {
        internal string id;
        internal string name;
        internal string intro;
        internal string url;
        internal List<TFEditableSource> sources = new List<TFEditableSource>();

        internal XmlDocument xDoc;
        internal TFEditableCourse parentCourse;

        // 构造函数
        public TFEditableCourseLine(string _id, string _name, string _intro, string _url, TFEditableCourse _parentCourse = null, XmlDocument _xDoc = null)
        {
            id = _id;
            name = _name;
            intro = _intro;
            url = _url;
            // Registration happens here, so constructing two lines with the same course adds two
            // entries.
            if (_parentCourse != null)
            {
                parentCourse = _parentCourse;
                parentCourse.courseLines.Add(this);
            }
            // Only needed when there is no parent course, because GetXmlNode then falls back to
            // it.
            if (_xDoc != null)
            {
                xDoc = _xDoc;
            }
        }

        // 返回当前对象的XML节点
        public XmlElement GetXmlNode(bool needUrl = true)
        {
            // Uses the course's document, or the line's own one when it has no course, as its
            // sources do.
            XmlElement xmlE = (parentCourse != null ? parentCourse.xDoc : xDoc).CreateElement("courseLine");
            xmlE.SetAttribute("id", id);
            xmlE.SetAttribute("name", name);
            xmlE.SetAttribute("intro", intro);
            // With needUrl false, the element carries only id, name, intro and the src children.
            if (needUrl)
                xmlE.SetAttribute("url", url);
            
            int sourceCount = this.sources.Count;
            // Each source adds one src child in list order. Sources built through the course-line
            // constructor pick the same document as this line, which AppendChild requires.
            for (int i = 0; i < sourceCount; i++)
            {
                xmlE.AppendChild(this.sources[i].GetXmlNode());
            }
            return xmlE;
        }
    }
}
