using System;
using System.ComponentModel;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Selritro.Core.Views.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Selritro.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMyComicView : ContentPageBase<EditMyComicViewModel>
    {
        public EditMyComicView(IViewModel vm) : base(vm)
        {
            InitializeComponent();

            this.ViewModel.PropertyChanged += Vm_PropertyChanged;
            this.myEditor.TextChanged += MyEditor_TextChanged;
        }

        ~EditMyComicView()
        {
            this.ViewModel.PropertyChanged -= Vm_PropertyChanged;
            this.myEditor.TextChanged -= MyEditor_TextChanged;
        }

        void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "MyComic") && ViewModel.MyComic != null)
            {
                this.secondStack.IsVisible = !string.IsNullOrWhiteSpace(ViewModel.MyComic.Place);
            }
        }

        void MyEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.myEditor.Text != null && this.myEditor.Text.Length == 0)
                this.myEditor.Text = null;
        }

        void Tapped_Tapped(object sender, System.EventArgs e)
        {
            this.secondStack.IsVisible = false;
        }
    }
}
