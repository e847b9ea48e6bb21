using System.Xml.Serialization;
using System.Collections;


namespace TestStepLib
{
    public class ReportHeader
    {
        /// <summary>
        /// A class within ReportHeader.  Used to double-nest the Collections object effectively.
        /// </summary>
        public class ReportHeaderItem
        {
            public string Name;
            public string Value;

            public ReportHeaderItem(string MyName, string MyValue)
            {
                Name = MyName;
                Value = MyValue;
            }

            public ReportHeaderItem()
            {
            }
        }

        public class ReportHeaderGroup
        {
            public string GroupName;

            [XmlArray("HeaderItems")]
            [XmlArrayItem("HeaderItem", typeof(ReportHeaderItem))]
            public ArrayList ReportHeaderItems = new ArrayList();
        }


        [XmlArray("HeaderGroups")]
        [XmlArrayItem("HeaderGroup", typeof(ReportHeaderGroup))]
        public ArrayList ReportHeaderGroups = new ArrayList();

        public ReportHeader()
        {
        }

        /// <summary>
        /// Add name/value pairs into a group name header table.
        /// </summary>
        public void AddHeader(string GroupName, string Name, string Value)
        {
            bool GroupNameFound = false;
            bool NameFound = false;
            
            foreach (ReportHeaderGroup MyGroup in ReportHeaderGroups)
            {
                if (MyGroup.GroupName == GroupName)
                {
                    GroupNameFound = true;
                    foreach (ReportHeaderItem MyItem in MyGroup.ReportHeaderItems)
                    {
                        if (MyItem.Name == Name)
                        {
                            NameFound = true;
                            MyItem.Value = Value;
                            break; //Exit loop, we are done.
                        }
                    }

                    // The GroupName has been found in a ReportHeaderGroup object,
                    // yet the Name has not been found in that ReportHeaderGroup object.
                    if (NameFound == false)
                    {
                        // Add just a Name/Value pair into the existing ReportHeaderGroup object.
                        MyGroup.ReportHeaderItems.Add(new ReportHeaderItem(Name, Value));
                        break; //Exit loop
                    }
                }
              
                // Exit loop when the GroupName has already been found.
                if (GroupNameFound)
                    break;
            }

            // We exit this loop when the GroupName has NOT yet been found...
            if(GroupNameFound == false)
            {
                // Create a new ReportHeaderGroup object, add it to Collections.
                ReportHeaderGroup NewMyGroup = new ReportHeaderGroup();
                ReportHeaderGroups.Add(NewMyGroup);

                // Set the GroupName, NOT the CAT Setting GroupName so that users can change their own GroupName,
                // that same GroupName will be the one used the next time we run.
                NewMyGroup.GroupName = GroupName;

                NewMyGroup.ReportHeaderItems.Add(new ReportHeaderItem(Name, Value));
            }
        }




        /// <summary>
        /// Add name/value pairs into the "Test Session Details" group of the report header.
        /// </summary>
        public void AddHeader(string Name, string Value)
        {
            AddHeader("Test Session Details", Name, Value);
        }
        
    }
}
