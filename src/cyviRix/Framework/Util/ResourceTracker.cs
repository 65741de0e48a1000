/*
 * Keeps a list of ResourceItem entries, each holding a name, a stack trace and a reference, so
 * live objects can be listed with where they were created. A 30-second timer, and each read of
 * ResourceCount or Resources, runs clearTimer_Elapsed to drop entries whose IsAlive is false. In a
 * tracker built with isDisposable, such entries must also have IsDisposed set, which
 * DisposeResource does. All list access locks on the tracker itself, because the timer fires on
 * another thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace cyviRix.Framework.Util
{
    /// <summary>
    /// This is a class strictly meant to log and track resources, and potentially leaked resources.
    /// Use this to add tracking to arbitrary resources.  It only tracks while they are alive.
    /// The resources will automatically get removed from tracking if they are garbage collected.
    /// </summary>
    /// <typeparam name="TObject"></typeparam>
    public class ResourceTracker<TObject>
    {

        /// <summary>
        /// resourceType labels the text dump and names the XML elements, so DumpResourceStringXML
        /// needs it to be a valid XML name.
        /// </summary>
        protected string resourceType;
        protected List<ResourceItem<TObject>> resources;
        protected System.Timers.Timer clearTimer;
        protected bool isDisposable;

        public ResourceTracker(bool isDisposable)
            : this(typeof(TObject).Name, isDisposable)
        {
        }

        public ResourceTracker(string resourceType, bool isDisposable)
        {
            this.resourceType = resourceType;
            this.isDisposable = isDisposable;
            this.resources = new List<ResourceItem<TObject>>();

            // The timer starts at construction and fires every 30000 ms.
            this.clearTimer = new System.Timers.Timer(30000);
            this.clearTimer.Elapsed += new System.Timers.ElapsedEventHandler(clearTimer_Elapsed);
            this.clearTimer.Start();

        }

        private void clearTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (this)
            {
                // Walking backwards lets RemoveAt drop an entry without shifting the entries still
                // to be visited.
                for (int i = resources.Count - 1; i >= 0; i--)
                {
                    if (!resources[i].IsAlive)
                    {
                        // In disposable mode a dead entry that was never marked disposed stays
                        // listed, so undisposed objects remain visible in the dumps.
                        if (this.isDisposable)
                        {
                            if (resources[i].IsDisposed)
                                this.resources.RemoveAt(i);
                        }
                        else
                        {
                            this.resources.RemoveAt(i);
                        }
                    }
                }
            }
        }

        protected ResourceItem<TObject> GetResourceItem(TObject reference)
        {
            // A null reference finds nothing; otherwise the first live entry whose Reference
            // Equals the argument is returned, so with duplicates only the earliest is found.
            if (reference != null)
            {
                lock (this)
                {
                    foreach (ResourceItem<TObject> resource in resources)
                    {
                        if (resource != null && resource.IsAlive && resource.Reference != null)
                        {
                            if (resource.Reference.Equals(reference))
                                return resource;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The ResourceType is the logical type of resource being tracked, meant for human readable information
        /// </summary>
        public string ResourceType
        {
            get { return this.resourceType; }
        }

        /// <summary>
        /// The total count of resources being tracked.
        /// </summary>
        public int ResourceCount
        {
            get
            {
                // Pruning runs before counting, so entries already seen as dead are excluded,
                // subject to the disposable rule.
                clearTimer_Elapsed(null, null);
                lock (this)
                {
                    return resources.Count;
                }
            }
        }

        /// <summary>
        /// Gets a list of the ResourceItems currently being tracked.
        /// </summary>
        public List<ResourceItem<TObject>> Resources
        {
            get
            {
                clearTimer_Elapsed(null, null);
                // The copy lets callers iterate without holding the lock, though the ResourceItem
                // objects themselves are shared.
                List<ResourceItem<TObject>> resources = new List<ResourceItem<TObject>>();
                lock (this)
                {
                    foreach (ResourceItem<TObject> r in this.resources)
                    {
                        bool isAlive = r.IsAlive; // this will force the reference check
                        resources.Add(r);
                    }
                }
                return resources;
            }
        }

        public string DumpResources
        {
            get
            {
                StringBuilder sb = new StringBuilder("");
                DumpResourceString(sb);
                return sb.ToString();
            }
        }

        public void DumpResourceString(StringBuilder sb)
        {
            lock (this)
            {
                // No pruning happens here, so the count can include entries the next timer tick
                // would remove.
                sb.AppendFormat("There are {0} allocated {1} resources.", resources.Count, resourceType);
                sb.AppendLine();
                foreach (ResourceItem<TObject> r in resources)
                {
                    bool isAlive = r.IsAlive; // this will force the reference check
                    sb.AppendFormat("{0}: {1}", resourceType, r.Name);
                    sb.AppendLine();
                    sb.AppendFormat("Stacktrace: {0}", r.StackTrace);
                    sb.AppendLine();
                }
            }
        }

        public string DumpResourceStringXML()
        {
            lock (this)
            {
                XmlDocument xmldoc = new XmlDocument();
                XmlElement xmlRoot = xmldoc.CreateElement("Root");
                xmldoc.AppendChild(xmlRoot);

                // Newline CDATA sections are only for layout: one follows the list element, one
                // precedes each item, and one follows the last item.
                XmlCDataSection xmlcd = xmldoc.CreateCDataSection(Environment.NewLine);

                XmlElement xmlElList = xmldoc.CreateElement(resourceType + "-List");
                xmldoc.DocumentElement.AppendChild(xmlElList);
                xmlElList.SetAttribute("Count", String.Format("{0}", resources.Count));
                xmldoc.DocumentElement.AppendChild(xmlcd);

                foreach (ResourceItem<TObject> r in resources)
                {
                    bool isAlive = r.IsAlive; // this will force the reference check
                    XmlElement xmlEl = xmldoc.CreateElement(resourceType);
                    xmlElList.AppendChild(xmlEl);
                    xmlEl.SetAttribute("Name", r.Name);
                    xmlEl.InnerText = Environment.NewLine + r.StackTrace;

                    xmlcd = xmldoc.CreateCDataSection(Environment.NewLine);
                    xmlElList.InsertBefore(xmlcd, xmlEl);
                }

                if (resources.Count > 0)
                {
                    xmlcd = xmldoc.CreateCDataSection(Environment.NewLine);
                    xmlElList.InsertAfter(xmlcd, xmlElList.LastChild);
                }

                // Returns the inner XML of the temporary Root element, that is the list element
                // and its trailing newline, not a whole document.
                return xmldoc.DocumentElement.InnerXml;
            }
        }

        public void AddResource(string className, string stackTrace, TObject reference)
        {
            lock (this)
            {
                // There is no duplicate check, so adding the same reference twice creates two
                // entries.
                ResourceItem<TObject> item = new ResourceItem<TObject>(className, stackTrace, reference);
                this.resources.Add(item);
            }
        }

        public void DisposeResource(TObject reference)
        {
            ResourceItem<TObject> item = GetResourceItem(reference);
            if (item != null)
            {
                // Marking disposed only matters in disposable mode, where it lets the next prune
                // remove the entry once it is no longer alive.
                item.IsDisposed = true;
            }
        }

        public void SetClassName(string className, TObject reference)
        {
            ResourceItem<TObject> item = GetResourceItem(reference);
            if (item != null)
            {
                item.ClassName = className;
            }
        }
    }
}
