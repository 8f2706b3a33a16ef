/*
 * Keeps the editable list of boxes and the index of the selected one, and moves each box's
 * selected flag along with that index. The add, remove and select calls unflag the old selection
 * before the index moves. Saving converts every box to an XMLBox and serializes the list with
 * XmlSerializer. Loading builds a fresh Box for each deserialized XMLBox, swaps the new list in
 * and clears the selection.
 */
namespace BoxEdit3D
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System.Xml;
    using System.Xml.Serialization;
    using System.IO;

    class Scene
    {

        #region Member Variables

        /// <summary>
        /// Untyped list of Box objects. A box's position in it is the index that selection, picking
        /// and getBox use, so removing a box shifts the indexes of the boxes after it.
        /// </summary>
        private ArrayList m_boxes = new ArrayList();
        /// <summary>
        /// Every method here sets this to -1 or to a valid position, which is what isBoxSelected
        /// relies on.
        /// </summary>
        private int m_selectedBox = -1;                 // index of the currently selected box
        // -1 if no box that is selected
        private ArrayList m_xmlBoxes;


        #endregion // Member Variables
        #region Member Methods

        /// <summary>
        /// The new box becomes the selection. It is flagged and appended first. The previous
        /// selection is unflagged afterwards, and its index is still valid because Add only
        /// appends. Example: with three boxes and index 1 selected, adding gives four boxes,
        /// unflags box 1 and sets the index to 3. When nothing is selected, the range check skips
        /// the unflag step.
        /// </summary>
        public void addBox(Box box)
        {
            box.setSelectedStatus(true);

            m_boxes.Add(box);
            if (!((m_selectedBox < 0) || m_selectedBox >= m_boxes.Count))
                ((Box)m_boxes[m_selectedBox]).setSelectedStatus(false);

            m_selectedBox = m_boxes.Count - 1;
        }

        /// <summary>
        /// The selection is cleared whichever box is removed, because removal shifts later indexes
        /// and the stored index could then point at a different box. ArrayList.Remove drops the
        /// first matching entry and does nothing if the box is absent.
        /// </summary>
        public void removeBox(Box box)
        {

            if (!((m_selectedBox < 0) || m_selectedBox >= m_boxes.Count))
                ((Box)m_boxes[m_selectedBox]).setSelectedStatus(false);

            m_boxes.Remove(box);
            m_selectedBox = -1;
        }

        /// <summary>
        /// An index outside the list, such as -1, only clears the current selection. UserInput
        /// deselects this way.
        /// </summary>
        public void selectBox(int index)
        {
            // Pass selection status from last selected box to index
            if ((m_selectedBox >= 0) && (m_selectedBox < m_boxes.Count))
            {
                ((Box)m_boxes[m_selectedBox]).setSelectedStatus(false);
                m_selectedBox = -1;
            }

            if (!((index < 0) || (index >= m_boxes.Count)))
            {
                m_selectedBox = index;
                ((Box)m_boxes[m_selectedBox]).setSelectedStatus(true);
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the index is -1 or outside the list.
        /// </summary>
        public Box getSelectedBox()
        {
            if (!((m_selectedBox < 0) || (m_selectedBox >= m_boxes.Count)))
                return (Box)m_boxes[m_selectedBox];
            else
                return null;
        }

        public int getSelectedBoxNumber()
        {
            return m_selectedBox;
        }

        public int numberOfBoxes()
        {
            return m_boxes.Count;
        }

        public bool isBoxSelected()
        {
            return m_selectedBox != -1;
        }

        /// <summary>
        /// An out-of-range index gives null instead of an exception.
        /// </summary>
        public Box getBox(int index)
        {
            if ((index >= 0) && (index < m_boxes.Count))
                return (Box)m_boxes[index];
            else
                return null;
        }

        /// <summary>
        /// m_xmlBoxes is rebuilt from the current boxes on every save, in list order, so the order
        /// in the file matches the scene indexes.
        /// </summary>
        public void saveSceneToXML(string filename)
        {
            m_xmlBoxes = new ArrayList(m_boxes.Count);

            foreach (Box box in m_boxes)
            {
                XMLBox xml = box.getXMLBox();
                m_xmlBoxes.Add(xml);
            }

            // The root is an untyped ArrayList, so XMLBox is passed as an extra type to tell the
            // serializer what the elements are. Loading passes the same type array, so writing and
            // reading agree.
            Type[] TypeArray = { typeof(XMLBox) };
            XmlSerializer writer = new XmlSerializer(typeof(ArrayList), TypeArray);
            // StreamWriter creates or overwrites the file. The finally block closes it even when
            // serialization throws, and the exception still reaches the caller.
            TextWriter file = new StreamWriter(filename);
            try
            {
                writer.Serialize(file, m_xmlBoxes);
            }
            finally
            {
                file.Close();
            }
        }


        public bool loadSceneFromXML(GraphicsDeviceManager graphics, string filename)
        {
            Type[] TypeArray = { typeof(XMLBox) };
            XmlSerializer serializer = new XmlSerializer(typeof(ArrayList), TypeArray);
            serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
            serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);

            XmlReaderSettings settings = new XmlReaderSettings();
            // Whitespace and comments are skipped so that the reader's first content is the
            // element that CanDeserialize checks.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;

            XmlReader reader = XmlReader.Create(filename, settings);
            try
            {
                // CanDeserialize tests whether the current element is the root that the ArrayList
                // serializer expects. On a mismatch the method returns false before the boxes are
                // touched.
                if (!serializer.CanDeserialize(reader))
                {
                    reader.Close();
                    return false;
                }
                else
                {
                    m_xmlBoxes = (ArrayList)serializer.Deserialize(reader);
                    reader.Close();

                    // The old boxes are replaced only after Deserialize has returned, and the
                    // selection index is cleared because the old index means nothing in the new
                    // list.
                    m_boxes = new ArrayList(m_xmlBoxes.Count);

                    foreach (XMLBox xmlBox in m_xmlBoxes)
                    {
                        Box box = new Box(graphics, xmlBox);
                        m_boxes.Add(box);
                    }

                    m_selectedBox = -1;
                    return true;
                }
            }
            catch (XmlException)
            {
                // So does a file that is not XML, on which the reader fails before the root.
                reader.Close();
                // Each failure path returns false, and UserInput then keeps its command history.
                return false;
            }
            catch (InvalidOperationException)
            {
                // So does a file whose root matches but whose body breaks off or is malformed.
                reader.Close();
                return false;
            }

        }


        /// <summary>
        /// Unknown elements and attributes are only written to the console. Deserialization goes on
        /// and ignores them.
        /// </summary>
        private void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
            System.Console.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
        }

        private void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
            System.Xml.XmlAttribute attr = e.Attr;
            System.Console.WriteLine("Unknown attribute " +
            attr.Name + "='" + attr.Value + "'");
        }

        /// <summary>
        /// Boxes are drawn in list order, all with the same view-projection matrix.
        /// </summary>
        public void render(Matrix viewProjectionMatrix)
        {
            // Simple render algorithm that renders every box on its own
            foreach (Box box in m_boxes)
            {
                box.render(viewProjectionMatrix);
            }
        }

        /// <summary>
        /// The list is emptied and the index reset to -1, so isBoxSelected is false afterwards.
        /// </summary>
        public void reset()
        {
            m_boxes.Clear();
            m_selectedBox = -1;
        }

        #endregion // Member Methods
    }
}
