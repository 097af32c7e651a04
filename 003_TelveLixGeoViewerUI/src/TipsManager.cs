using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using TelveLix.GeoViewer.Library;
using System.Xml;
using System.IO;

namespace TelveLix.GeoViewer.UI
{
    /// <summary>
    /// Tips object holds tip text, along with a tip number. Tip number is set for the user's convenience.
    /// </summary>
    public class Tip
    {
        /// <summary>
        /// To construct, simply throw in a tip text and number.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="number"></param>
        public Tip(String text, int number)
        {
            // The prefix is flow-document markup, so the tip body must also be markup that can
            // follow a paragraph.
            string prefix = "<Paragraph FontSize=\"12\"><Bold>Tip " + number + "</Bold></Paragraph>" + System.Environment.NewLine;
            Text = prefix + text;
            Number = number;
        }

        /// <summary>
        /// Accessor for the tip's text.
        /// </summary>
        public string Text
        {
            get;
            private set; 
        }

        /// <summary>
        /// Accessor for the tip's number.
        /// </summary>
        public int Number
        {
            get;
            private set; 
        }
    }

    /// <summary>
    /// TipManager parses the embedded tips_n_tricks.xml resource and places each tip into an object. Tips can then be accessed from the list of Tips objects.
    /// </summary>
    public class TipManager
    {
        private int m_tipNum;

        public TipManager()
        {
            // Tips are numbered from 1 in document order.
            m_tipNum = 1;
            Tips = new List<Tip>();

            string appName = System.Windows.Application.ResourceAssembly.GetName().Name;
            string uri = string.Format("pack://application:,,,/{0};component/", appName);
            uri += @"Resources/";

            // Throws when the resource is missing from the application assembly's Resources
            // folder.
            Stream read = Application.GetResourceStream(new Uri(uri + "tips_n_tricks.xml")).Stream;
            
            var xmlDoc = XDocument.Load(new StreamReader(read));
            CreateTipList(xmlDoc);            
        }

        private void CreateTipList(XContainer cont)
        {
            
            // Nested Section elements are each added, and the outer one's saved text also contains
            // the inner ones.
            foreach (XNode n in cont.DescendantNodes())
            {
                XElement xele = n as XElement;
                if (xele != null) 
                {
                    if (xele.Name.LocalName.Equals("Section")) {
                        AddTipToList(xele);
                    }
                }
            }
        }

        

        private void AddTipToList(XElement e)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Omitting the declaration lets the saved XML be joined directly after the prefix.
            settings.OmitXmlDeclaration = true;

            using (XmlWriter xw = XmlWriter.Create(sb, settings))
            {
                e.Save(xw);
            }

            Tip t = new Tip(sb.ToString(), m_tipNum);
            // The counter counts only added sections, so numbers have no gaps.
            m_tipNum++;
            Tips.Add(t);
        }

        public List<Tip> Tips
        {
            get;
            private set;
        }
    }
}
