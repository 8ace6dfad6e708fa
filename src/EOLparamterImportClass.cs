/*
 * Holds one imported parameter record: a group name and key, a parameter name, and a new and an
 * old integer value. Each property only reads or writes its backing field, with no checks or
 * conversion.
 */
namespace CallaRel.Pages
{
    public class EOLparamterImportClass
    {

        private string strGroup; // Name der Gruppe
        private string strGroupKey; // Schlüssel der Gruppe
        private string strParameter; //Name des Parameters
        private int iNewValue; // Neuer Parameter
        private int iOldValue;   // Aktullaer Parameter

        public EOLparamterImportClass()
        {
            // Strings start empty rather than null, so a fresh record's Group, GroupKey and
            // Parameter can be read without null checks.
            strGroupKey = "";
            strGroup = "";
            strParameter = "";
            // -1 marks a value not yet assigned, so a real value of -1 can't be told from that
            // default.
            iNewValue = -1;
            iOldValue = -1;
        }


        public string Group
        {
            set
            {
                strGroup = value;
            }
            get
            {
                return strGroup;
            }
        }


        public string GroupKey
        {
            set
            {
                strGroupKey = value;
            }
            get
            {
                return strGroupKey;
            }
        }

        public string Parameter
        {
            set
            {
                strParameter = value;
            }
            get
            {
                return strParameter;
            }
        }


        public int NewValue
        {
            set
            {
                iNewValue = value;
            }
            get
            {
                return iNewValue;
            }
        }

        public int OldValue
        {
            set
            {
                iOldValue = value;
            }
            get
            {
                return iOldValue;
            }
        }

    }
}
