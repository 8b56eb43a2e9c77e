/*
 * Adapts a TrainerViewModel to the IDrawObjectsApp interface by exposing its training classes as
 * DrawObjectsClass values. Setting Model subscribes to the view model's change events, and changes
 * to Title, ActiveClass or Classes rebuild ActiveClass from the view model. In the other
 * direction, setting ActiveClass from outside marks the view model class with the same name as
 * active.
 */
using AITrainings;
using calnera.browser;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DeepLearningTrainer
{
	internal class DrawObjectsApp : IDrawObjectsApp, INotifyPropertyChanged
	{
		private IDrawObjectsClass m_activeClass;
		private TrainerViewModel m_trainerViewModel;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Unhooks the old view model before hooking the new one, so only the current instance
		/// drives updates. Assigning null detaches it and clears ActiveClass through
		/// UpdateActiveClass.
		/// </summary>
		internal TrainerViewModel Model
		{
			get => m_trainerViewModel;
			set
			{
				if (m_trainerViewModel != null)
				{
					m_trainerViewModel.PropertyChanged -= TrainerViewModel_PropertyChanged;
				}

				m_trainerViewModel = value;
				if (m_trainerViewModel != null)
				{
					m_trainerViewModel.PropertyChanged += TrainerViewModel_PropertyChanged;
				}

				UpdateActiveClass();
			}
		}

		public string Name => "Deep Learning Trainer";

		public System.Drawing.Image Icon => AITrainings.Properties.Resources.deep_learning_icon_16;

		public IDrawObjectsClass ActiveClass
		{
			get => m_activeClass;
			set
			{
				// This is a reference comparison. AsDrawObjectClass builds a new object on every
				// call, so each non-null refresh passes this check, re-runs SetActiveClass and
				// raises PropertyChanged.
				if (m_activeClass != value)
				{
					m_activeClass = value;
					SetActiveClass(m_activeClass);
					OnPropertyChanged(nameof(ActiveClass));
				}
			}
		}

		/// <summary>
		/// Built anew on each read. With no model or no class list it returns an empty array rather
		/// than null.
		/// </summary>
		public IDrawObjectsClass[] Classes => GetAllClasses();

		private void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void TrainerViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Title is included because it feeds the tag that AsDrawObjectClass builds for
				// each class.
				case nameof(TrainerViewModel.Title):
				case nameof(TrainerViewModel.ActiveClass):
				case nameof(TrainerViewModel.Classes):
					UpdateActiveClass();
					break;
				default:
					break;
			}
		}

		private void SetActiveClass(IDrawObjectsClass drawObjectsClass)
		{
			if (drawObjectsClass == null)
			{
				return;
			}

			// Matches by Name using string Equals. A name with no match is ignored, and no other
			// class is set inactive here.
			var vmClass = m_trainerViewModel.Classes.Where(c => c.Name.Equals(drawObjectsClass.Name)).FirstOrDefault();
			if (vmClass != null)
			{
				vmClass.IsActive = true;
			}
		}

		private void UpdateActiveClass()
		{
			var model = m_trainerViewModel;
			var activeClass = model?.ActiveClass;
			// Keeps the view model's active class only while a class with that name is still in
			// Classes; otherwise ActiveClass becomes null, for example after that class is
			// removed.
			ActiveClass = activeClass != null && model.Classes.Any(c => c.Name.Equals(activeClass.Name))
				? AsDrawObjectClass(model, activeClass)
				: null;
		}

		private IDrawObjectsClass[] GetAllClasses()
		{
			TrainerViewModel trainer = m_trainerViewModel;
			if (trainer != null && trainer.Classes != null)
			{
				return [.. trainer.Classes.Select(c => AsDrawObjectClass(trainer, c))];
			}

			return new IDrawObjectsClass[0];
		}

		/// <summary>
		/// The second tag combines the trainer title and the class name, so renaming the training
		/// changes the tags of every class.
		/// </summary>
		private static IDrawObjectsClass AsDrawObjectClass(TrainerViewModel trainer, TrainerClassViewModel trainerClass)
		{
			return new DrawObjectsClass
			{
				Style = trainerClass.StyleRule,
				Name = trainerClass.Name,
				IsBackground = trainerClass.IsBackgroundClass,
				Tags =
				[
					"DL Trainer",
					ObjectsHelper.GetClassTagName(trainer.Title, trainerClass.Name)
				]
			};
		}
	}
}
