/*
 * Data classes for an editable course tree: a course holds chapters and course lines, a chapter
 * holds subjects, and a subject holds sources. A chapter's constructor, and a subject's when given
 * a chapter, adds the new object to its parent's list, so creation order becomes list order.
 * GetXmlNode turns a node and its children into elements created from a document in the tree.
 */
using System.Collections.Generic;
using System.Xml;
using Ionic.Zip;



namespace ModuleCourse
{
    public class EditableCourseData
    {
        public EditableCourseData()
        {

        }

    }

    public class TFEditableCourse
    {
        internal XmlDocument xDoc;

        internal string id = "";
        internal string name = "";
        internal string intro = "";
        internal string tags = "";

        internal List<TFEditableChapter> chapters = new List<TFEditableChapter>();

        internal List<TFEditableCourseLine> courseLines = new List<TFEditableCourseLine>();

        public TFEditableCourse(string _id, string _name, string _intro, string _tags, XmlDocument _xDoc)
        {
            id = _id;
            name = _name;
            intro = _intro;
            tags = _tags;
            xDoc = _xDoc;
        }
    }

    public class TFEditableChapter
    {
        internal TFEditableCourse parentCourse;

        internal string id = "";
        internal string name = "";
        internal string intro = "";

        internal List<TFEditableSubject> subjects = new List<TFEditableSubject>();

        /// <summary>
        /// The course must not be null; the chapter appends itself to the course's chapters list,
        /// so callers need not register it.
        /// </summary>
        public TFEditableChapter(string _id, string _name, string _intro, TFEditableCourse _parentCourse)
        {
            id = _id;
            name = _name;
            intro = _intro;

            parentCourse = _parentCourse;
            parentCourse.chapters.Add(this);
        }

        /// <summary>
        /// Builds a chapter element with id, name and intro, then adds one child per subject in
        /// list order; the element comes from the course's document, so it can be inserted there.
        /// </summary>
        public XmlElement GetXmlNode()
        {
            XmlElement temp = parentCourse.xDoc.CreateElement("chapter");

            temp.SetAttribute("id", id);
            temp.SetAttribute("name", name);
            temp.SetAttribute("intro", intro);

            for (int i = 0, length = subjects.Count; i < length; i++)
            {
                temp.AppendChild(subjects[i].GetXmlNode());
            }

            return temp;
        }
    }

    //小节
    public class TFEditableSubject
    {
        internal string id;
        internal string name;
        internal string intro;
        internal XmlDocument xDoc;

        internal TFEditableChapter parentChapter;

        internal List<TFEditableSource> sources = new List<TFEditableSource>();

        /// <summary>
        /// Both links are optional: a subject with no chapter is added to no list, and one with no
        /// document relies on its chapter's course when serialized.
        /// </summary>
        public TFEditableSubject(string _id, string _name, string _intro, TFEditableChapter _parentChapter = null, XmlDocument _xDoc = null)
        {
            id = _id;
            name = _name;
            intro = _intro;

            if (_parentChapter != null)
            {
                parentChapter = _parentChapter;
                parentChapter.subjects.Add(this);
            }

            if (_xDoc != null)
            {
                xDoc = _xDoc;
            }
        }

        public TFEditableSubject()
        {

        }

        public XmlElement GetXmlNode()
        {
            XmlElement temp;
            // A subject's own document takes priority; with neither a document nor a chapter, the
            // else branch dereferences a null parentChapter and throws.
            if (xDoc != null)
            {
                temp = xDoc.CreateElement("subject");
            }
            else
            {
                temp = parentChapter.parentCourse.xDoc.CreateElement("subject");
            }

            temp.SetAttribute("id", id);
            temp.SetAttribute("name", name);
            temp.SetAttribute("intro", intro);

            for (int i = 0, length = sources.Count; i < length; i++)
            {
                temp.AppendChild(sources[i].GetXmlNode());
            }

            return temp;
        }
    }
}
