/*
 * Holds a tree of change-notifying parameter objects. ProcessParameterData carries string and
 * integer settings plus one Class_RSymphony_InPin_2. That object holds a Dimension and a
 * Class_Sample, which in turn holds five numeric entries of types Class_Number_00 to
 * Class_Number_04. Every property follows one pattern: the setter stores the value and then calls
 * RaisePropertyChanged with the property's own name, with no comparison to the old value and no
 * range check. The classes create nothing themselves, so each nested reference stays null until a
 * caller assigns it; strings start null and numbers start at zero.
 */
using BELROREL.RAD.Infrastructure.New.PrismExtension;
using Newtonsoft.Json;
using System;

namespace BELROREL.DIOS.Modules.ImageView.ImageProcess
{
    /// <summary>
    /// Top of the tree. A listener here hears about a replaced RSymphony_InPin_2 reference, but not
    /// about edits inside that nested object, which raise on the nested instance only.
    /// </summary>
    public class ProcessParameterData : NotificationObject
    {
        private string _pLType;
        public string PLType
        {
            get { return _pLType; }
            set
            {
                // Setting the same string again still raises PLType, since there is no equality
                // check, so listeners must tolerate repeated notifications.
                _pLType = value;
                // The string must match the property name exactly; if the property is renamed and
                // this string is not, bindings to the new name get no updates.
                RaisePropertyChanged("PLType");
            }
        }
        private string _moduleName;
        public string ModuleName
        {
            get { return _moduleName; }
            set
            {
                _moduleName = value;
                RaisePropertyChanged("ModuleName");
            }
        }
        private string _functionName;
        public string FunctionName
        {
            get { return _functionName; }
            set
            {
                _functionName = value;
                RaisePropertyChanged("FunctionName");
            }
        }
        /// <summary>
        /// Plain int with default 0. The setter accepts any value, including negatives, because no
        /// range is enforced.
        /// </summary>
        private int _pLInstanceCreate;
        public int PLInstanceCreate
        {
            get { return _pLInstanceCreate; }
            set
            {
                _pLInstanceCreate = value;
                RaisePropertyChanged("PLInstanceCreate");
            }
        }
        /// <summary>
        /// Null until assigned, so code reading RSymphony_InPin_2.Sample must check both levels
        /// before use.
        /// </summary>
        private Class_RSymphony_InPin_2 _rSymphony_InPin_2;
        public Class_RSymphony_InPin_2 RSymphony_InPin_2
        {
            get { return _rSymphony_InPin_2; }
            set
            {
                _rSymphony_InPin_2 = value;
                RaisePropertyChanged("RSymphony_InPin_2");
            }
        }
        /// <summary>
        /// WLShift and WWShift are independent ints starting at 0. Each setter notifies only its
        /// own name, so a change to one never signals the other.
        /// </summary>
        private int _wLShift;
        public int WLShift
        {
            get { return _wLShift; }
            set
            {
                _wLShift = value;
                RaisePropertyChanged("WLShift");
            }
        }
        private int _wWShift;
        public int WWShift
        {
            get { return _wWShift; }
            set
            {
                _wWShift = value;
                RaisePropertyChanged("WWShift");
            }
        }
        /// <summary>
        /// Stored verbatim, with no trimming, case change or validation before the notification.
        /// </summary>
        private string _vOILUTFunction;
        public string VOILUTFunction
        {
            get { return _vOILUTFunction; }
            set
            {
                _vOILUTFunction = value;
                RaisePropertyChanged("VOILUTFunction");
            }
        }

    }
    /// <summary>
    /// Middle level of the tree, pairing an integer Dimension with the Sample holder. Replacing
    /// Sample raises "Sample" on this object, not on ProcessParameterData.
    /// </summary>
    public class Class_RSymphony_InPin_2 : NotificationObject
    {
        private Class_Sample _sample;
        public Class_Sample Sample
        {
            get { return _sample; }
            set
            {
                _sample = value;
                RaisePropertyChanged("Sample");
            }
        }
        /// <summary>
        /// Dimension is not tied to the Class_Sample contents in any way; Sample has exactly five
        /// slots whatever value Dimension holds.
        /// </summary>
        private int _dimension;
        public int Dimension
        {
            get { return _dimension; }
            set
            {
                _dimension = value;
                RaisePropertyChanged("Dimension");
            }
        }
    }
    /// <summary>
    /// Five fixed slots, each of a distinct type. Because the types differ, an object from one slot
    /// cannot be assigned to another slot without copying its fields into a new object of the other
    /// type.
    /// </summary>
    public class Class_Sample : NotificationObject
    {
        /// <summary>
        /// The backing fields use lower-case letters after the double underscores, while the
        /// properties use upper case; the notification string must use the property form, such as
        /// __Number__0.
        /// </summary>
        private Class_Number_00 __number__0;
        public Class_Number_00 __Number__0
        {
            get { return __number__0; }
            set
            {
                __number__0 = value;
                RaisePropertyChanged("__Number__0");
            }
        }
        /// <summary>
        /// Slots 1 to 4 repeat the pattern of slot 0. Each raises only its own name, so replacing
        /// __Number__3 does not notify listeners of the other slots.
        /// </summary>
        private Class_Number_01 __number__1;
        public Class_Number_01 __Number__1
        {
            get { return __number__1; }
            set
            {
                __number__1 = value;
                RaisePropertyChanged("__Number__1");
            }
        }
        private Class_Number_02 __number__2;
        public Class_Number_02 __Number__2
        {
            get { return __number__2; }
            set
            {
                __number__2 = value;
                RaisePropertyChanged("__Number__2");
            }
        }
        private Class_Number_03 __number__3;
        public Class_Number_03 __Number__3
        {
            get { return __number__3; }
            set
            {
                __number__3 = value;
                RaisePropertyChanged("__Number__3");
            }
        }
        private Class_Number_04 __number__4;
        public Class_Number_04 __Number__4
        {
            get { return __number__4; }
            set
            {
                __number__4 = value;
                RaisePropertyChanged("__Number__4");
            }
        }
    }
    /// <summary>
    /// One numeric entry: Type and Name strings, an int Size, and three doubles Min, Max and Value.
    /// Classes 01 to 04 have the same members and behaviour.
    /// </summary>
    public class Class_Number_00 : NotificationObject
    {

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        private int _size;
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// Min and Max are not compared with each other or with Value. For example, setting Min 10,
        /// Max 5 and Value 20 stores all three and raises three separate notifications.
        /// </summary>
        private double _min;
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                RaisePropertyChanged("Min");
            }
        }
        private double _max;
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                RaisePropertyChanged("Max");
            }
        }
        /// <summary>
        /// Inside this setter the backing field _value is distinct from the contextual keyword
        /// value; the assignment copies the incoming double into the field.
        /// </summary>
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
    /// <summary>
    /// Same shape as Class_Number_00 but a separate type, used for the second Sample slot.
    /// </summary>
    public class Class_Number_01 : NotificationObject
    {

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        private int _size;
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        /// <summary>
        /// As in the first entry, no order between Min and Max is enforced, and doubles such as NaN
        /// or infinity are stored unchanged.
        /// </summary>
        private double _min;
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                RaisePropertyChanged("Min");
            }
        }
        private double _max;
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                RaisePropertyChanged("Max");
            }
        }
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
    /// <summary>
    /// Type for the third slot, with the same members. Its defaults are null for Type and Name, 0
    /// for Size and 0.0 for the three doubles.
    /// </summary>
    public class Class_Number_02 : NotificationObject
    {

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        /// <summary>
        /// The setter puts no lower bound on Size, so 0 or negative values are accepted and
        /// notified.
        /// </summary>
        private int _size;
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        private double _min;
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                RaisePropertyChanged("Min");
            }
        }
        private double _max;
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                RaisePropertyChanged("Max");
            }
        }
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
    public class Class_Number_03 : NotificationObject
    {

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        private int _size;
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }
        /// <summary>
        /// Changing Name raises "Name", not anything derived from the string's content.
        /// </summary>
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        private double _min;
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                RaisePropertyChanged("Min");
            }
        }
        private double _max;
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                RaisePropertyChanged("Max");
            }
        }
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
    /// <summary>
    /// Type for the fifth and last slot; __Number__4 on Class_Sample is the only property here that
    /// uses it.
    /// </summary>
    public class Class_Number_04 : NotificationObject
    {

        private string _type;
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                RaisePropertyChanged("Type");
            }
        }
        private int _size;
        public int Size
        {
            get { return _size; }
            set
            {
                _size = value;
                RaisePropertyChanged("Size");
            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }
        private double _min;
        public double Min
        {
            get { return _min; }
            set
            {
                _min = value;
                RaisePropertyChanged("Min");
            }
        }
        private double _max;
        public double Max
        {
            get { return _max; }
            set
            {
                _max = value;
                RaisePropertyChanged("Max");
            }
        }
        /// <summary>
        /// Each assignment raises Value even when the double is unchanged, so a binding that writes
        /// back the same number triggers another notification.
        /// </summary>
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged("Value");
            }
        }
    }
}
