/*
 * Represents one label row in a label-creation form owned by a NewSeriesViewModel. Each new
 * instance takes the next of eight palette colors through a static counter shared by all
 * instances. Every change to Name or MyColor calls owner.Validate. Through IDataErrorInfo it
 * reports a name or color that is duplicated among the owner's Labels.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using GalaSoft.MvvmLight;

namespace SegmenterZoom.ViewModel
{
    public class CreatingLabelViewModel : ViewModelBase, IDataErrorInfo
    {
        NewSeriesViewModel owner;
        Color          myColor;
        string         name;

        public Color MyColor
        {
            get { return myColor; }
            set
            {
                if( myColor == value )
                    return;

                myColor = value;
                    RaisePropertyChanged("MyColor");
                // owner must be set before either setter runs, which is why the constructor
                // assigns it first.
                owner.Validate(  );
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if( name == value )
                    return;

                name = value;
                    RaisePropertyChanged("Name");
                owner.Validate(  );
            }
        }

        public static ObservableCollection<Color> Colors { get; }

        static CreatingLabelViewModel(  )
        {
            Colors = new ObservableCollection<Color>(  );
            Colors.Add((Color)ColorConverter.ConvertFromString("#222440"));
            Colors.Add((Color)ColorConverter.ConvertFromString("#044a4f"));
            Colors.Add((Color)ColorConverter.ConvertFromString("#13ab76"));
            Colors.Add((Color)ColorConverter.ConvertFromString("#97bf60"));
            Colors.Add((Color)ColorConverter.ConvertFromString("#dda94a"));
            Colors.Add((Color)ColorConverter.ConvertFromString("#d00d3f"));
            Colors.Add((Color)ColorConverter.ConvertFromString("#630455"));
            Colors.Add((Color)ColorConverter.ConvertFromString("#02276c"));
        }

        /// <summary>
        /// Shared by all instances and never reset. The first label gets index 0, and the ninth
        /// wraps back to 0 and so repeats the first color.
        /// </summary>
        static int colorIndex = -1;

        public CreatingLabelViewModel( NewSeriesViewModel vm )
        {
            owner = vm;

            colorIndex = ( colorIndex + 1 ) % Colors.Count;
            MyColor = Colors[ colorIndex ];
            // name starts as null, so setting "" still counts as a change and triggers
            // owner.Validate.
            Name = "";
        }   // ctor()

        string IDataErrorInfo.Error { get { return null; } }

        string IDataErrorInfo.this[string columnName]
        {
            get
            {
                // The count includes this label, so more than one means another label shares the
                // name. Blank names are never flagged.
                if( columnName == "Name"  && owner.Labels.Where(x => x.Name == Name).ToList().Count > 1 && !string.IsNullOrWhiteSpace(Name) )
                    return "Each label must have a unique name";

                // Colors are compared through their string form, so the alpha channel is part of
                // the match.
                if (columnName == "MyColor" && owner.Labels.Where(x => x.MyColor.ToString() == MyColor.ToString()).ToList().Count > 1)
                    return "Each label must have a unique color";

                return null;
            }
        }

    }   //  class CreatingLabelViewModel
}
