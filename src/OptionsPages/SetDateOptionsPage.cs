/*
 * Turns the page's five date and time fields and its setType choice into a SetDateOptionsSet
 * through the CollectData override. If any field reports a failed validation, it sets cancel,
 * shows an error box and returns null instead of a result.
 */
using EvteniaCustomControls;
using static Zenveren.ImageFunctions;
using System.Windows;
using System.Windows.Controls;

namespace Zenveren.OptionsPages
{
    /// <summary>
    /// Логика взаимодействия для SetDateOptionsPage.xaml
    /// </summary>
    public partial class SetDateOptionsPage : OptionsPage
    {
        public SetDateOptionsPage()
            : base()
        {
            InitializeComponent();
        }

        public SetDateOptionsPage(Window holder)
            : base(holder)
        {
            InitializeComponent();
        }

        protected override OptionsSet CollectData(ref bool cancel)
        {
            var result = new SetDateOptionsSet();

            // All five fields are checked before any of them is parsed, so the int.Parse calls
            // below run only on input that passed validation.
            if (days.ValidationFaled || month.ValidationFaled || years.ValidationFaled || hours.ValidationFaled || minutes.ValidationFaled)
            {
                cancel = true;
                MessageBox.Show("Данные введены неверно.", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }  
                
            // The argument order is year, month, day, hour, minute.
            result.DateSetting = new UnsafeDate(int.Parse(years.Text), int.Parse(month.Text), int.Parse(days.Text), int.Parse(hours.Text), int.Parse(minutes.Text));
                
                // SelectedIndex is compared with the enum's integer values, so the combo box items
                // must be in the same order as DateSetType. If no value matches, for example index
                // -1 when nothing is selected, SetType keeps its default value.
                if(setType.SelectedIndex==(int)DateSetType.Add)
                    result.SetType=DateSetType.Add;
                
                if (setType.SelectedIndex == (int)DateSetType.Sub)
                    result.SetType=DateSetType.Sub;
                
                if (setType.SelectedIndex == (int)DateSetType.Set)
                    result.SetType=DateSetType.Set;

            return result;
        }
    }

    public class SetDateOptionsSet:OptionsSet 
    {
        public UnsafeDate DateSetting;
        public DateSetType SetType;
    }
}
