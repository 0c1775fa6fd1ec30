/*
 * Scales the statistics page's controls to screen width against a 360-unit baseline, then fills
 * its detail area from the month picked in the bar chart: the month goes to the view model's
 * command, the detail list and the read count, and the detail sections appear on the first pick.
 */
using Selritro.Core.Common;
using Selritro.Core.ViewModel;

namespace Selritro.Core.Views
{
    public partial class ReadingStatisticsView : Selritro.Core.Views.Base.ContentPageBase<ReadingStatisticsViewModel>
    {
        private const int DEFAULT_SCREEN_WIDTH = 360;

        public ReadingStatisticsView(Selritro.Core.ViewModel.Base.IViewModel vm) : base(vm)
        {
            InitializeComponent();

            // A 720-wide screen gives a factor of 2, which doubles every size set below.
            var factor = CommonSettings.Screenwidth / DEFAULT_SCREEN_WIDTH;

            readingObjectiveChart.HeightRequest *= factor;
            readingObjectiveChart.WidthRequest *= factor;
            readingObjectiveChart.StrokeWidth *= factor;

            readCount.FontSize *= factor;
            readCountCaption.FontSize *= factor;

            readInfo.Spacing *= factor;
            readInfo.Margin = new Xamarin.Forms.Thickness(readInfo.Margin.Left * factor, readInfo.Margin.Top * factor, readInfo.Margin.Right * factor, readInfo.Margin.Bottom * factor);

            // Narrower screens replace the detail list's margin with a fixed 5 horizontal and 0
            // vertical.
            if (CommonSettings.Screenwidth < 360)
            {
                additionalInfo.Margin = new Xamarin.Forms.Thickness(5, 0);
            }
        }

        private void chart_ItemSelected(object sender, Selritro.Core.Views.Controls.HorizontalBarChartItemSelectedEventArgs e)
        {
            if (chart.SelectedItem != null)
            {
                Models.ReadingStatisticsMonth data = (Models.ReadingStatisticsMonth) chart.SelectedItem.TagData;

                ViewModel.SelectedMonthCommand?.Execute(data);

                additionalInfo.ItemsSource = data.AdditionalData;

                readCount.Text = data.ReadComicsCount.ToString();
                // A zero objective is skipped so nothing is divided by it; 6 read against an
                // objective of 12 gives 0.5.
                if (ViewModel.CurrentUserLogged.ReadingObjective > 0)
                {
                    readingObjectiveChart.Percentage = (double) data.ReadComicsCount / (double)ViewModel.CurrentUserLogged.ReadingObjective;
                }

                // These sections stay hidden until the first selection and this handler never
                // hides them again.
                if (!readingObjectiveChart.IsVisible)
                {
                    readingObjectiveChart.IsVisible = true;
                    readInfo.IsVisible = true;
                    additionalInfo.IsVisible = true;
                }
            }
        }
    }
}
