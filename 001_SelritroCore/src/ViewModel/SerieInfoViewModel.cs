/*
 * Turns a series header into the SerieInfo shown on an info page, copying the title and summary
 * and building a list of label and value pairs.
 */
using System.Collections.Generic;
using Selritro.Core.Common;
using Selritro.Core.Models;
using Selritro.Core.Models.Base;
using Selritro.Core.Services;
using Selritro.Core.ViewModel;
using Selritro.Core.ViewModel.Base;
using Xamarin.Forms;

namespace Selritro.Core.ViewModel
{
    public class SerieInfoViewModel : ViewModelBase
    {
		public SerieInfoViewModel()
        {
        }

		public SerieInfo SerieInfo { get; private set; }

		public void Initialize(SerieHeader serie) {
			SerieInfo = new SerieInfo {
				Title = serie.Title,
				Story = serie.Summary,
				Features = new List<List<string>>()
			};
			SerieInfo.Features.Add(new List<string> { Strings.Strings.Publisher, serie.Publisher.Name });
			// The publisher row is always added; the about row is added only when About has text.
			if (!string.IsNullOrEmpty(serie.About)) {
				SerieInfo.Features.Add(new List<string> { Strings.Strings.AboutEdition, serie.About });
			}
		}
    }
}
