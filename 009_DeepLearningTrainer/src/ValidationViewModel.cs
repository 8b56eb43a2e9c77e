/*
 * Keeps errors and warnings from two sources, validation and the training run, and exposes
 * combined views of them. Each setter notifies for itself and for every derived property that
 * reads it, then recomputes ShowWarning. ShowWarning is true only when there are no errors and at
 * least one warning. Empty combined error lists are reported as null.
 */
using System.Collections.Generic;
using System.Linq;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer
{
	internal class ValidationViewModel : PropertyChangedModel
	{
		/// <summary>
		/// Backing field for RunErrors.
		/// </summary>
		private ValidationMessage[] m_trainingErrors;
		private ValidationMessage[] m_validationErrors;
		private string[] m_validationWarnings;
		private string[] m_runWarnings;
		private bool m_showWarning;

		public ValidationMessage[] ValidationErrors
		{
			get => m_validationErrors;
			set
			{
				// Arrays are compared by reference, so assigning a new array with the same
				// contents still raises every notification.
				if (m_validationErrors != value)
				{
					m_validationErrors = value;
					OnPropertyChanged(nameof(ValidationErrors));
					OnPropertyChanged(nameof(AllErrors));
					OnPropertyChanged(nameof(FirstError));
					UpdateCanShowWarning();
				}
			}
		}

		public ValidationMessage[] RunErrors
		{
			get => m_trainingErrors;
			set
			{
				if (m_trainingErrors != value)
				{
					m_trainingErrors = value;
					OnPropertyChanged(nameof(RunErrors));
					OnPropertyChanged(nameof(AllErrors));
					OnPropertyChanged(nameof(FirstError));
					UpdateCanShowWarning();
				}
			}
		}

		/// <summary>
		/// Validation errors come before run errors. The result is null, not empty, when both
		/// sources are null or empty, so FirstError is then null as well.
		/// </summary>
		public ValidationMessage[] AllErrors =>
			((ValidationErrors ?? [])
				.Concat(RunErrors ?? []))
			.ToArray() is { Length: > 0 } errors
				? errors
				: null;

		public ValidationMessage FirstError => AllErrors?.FirstOrDefault();

		public string[] ValidationWarnings
		{
			get => m_validationWarnings;
			set
			{
				if (m_validationWarnings != value)
				{
					m_validationWarnings = value;
					OnPropertyChanged(nameof(ValidationWarnings));
					OnPropertyChanged(nameof(AllWarnings));
					OnPropertyChanged(nameof(FirstWarning));
					OnPropertyChanged(nameof(ExtraWarningsMessage));
					UpdateCanShowWarning();
				}
			}
		}

		public string[] RunWarnings
		{
			get => m_runWarnings;
			set
			{
				if (m_runWarnings != value)
				{
					m_runWarnings = value;
					OnPropertyChanged(nameof(RunWarnings));
					OnPropertyChanged(nameof(AllWarnings));
					OnPropertyChanged(nameof(FirstWarning));
					OnPropertyChanged(nameof(ExtraWarningsMessage));
					UpdateCanShowWarning();
				}
			}
		}

		/// <summary>
		/// Yields lazily and is re-enumerated on every read, so FirstWarning and
		/// ExtraWarningsMessage always see current values.
		/// </summary>
		public IEnumerable<string> AllWarnings
		{
			get
			{
				if (ValidationWarnings != null)
				{
					foreach (string warning in ValidationWarnings)
					{
						yield return warning;
					}
				}

				if (RunWarnings != null)
				{
					foreach (string warning in RunWarnings)
					{
						yield return warning;
					}
				}
			}
		}

		public string FirstWarning => AllWarnings.FirstOrDefault();

		/// <summary>
		/// Counts the warnings beyond the first. For example, 3 warnings give "2 more warnings", 2
		/// give "1 more warning", and 0 or 1 give null.
		/// </summary>
		public string ExtraWarningsMessage => AllWarnings.Count() is var extra && extra - 1 > 0
			? $"{extra - 1} more {(extra - 1 > 1 ? "warnings" : "warning")}"
			: null;

		public bool ShowWarning
		{
			get => m_showWarning;
			// Private, so it changes only through UpdateCanShowWarning.
			private set
			{
				if (m_showWarning != value)
				{
					m_showWarning = value;
					OnPropertyChanged(nameof(ShowWarning));
				}
			}
		}

		/// <summary>
		/// Each assignment raises its own notifications, and after the last one ShowWarning ends up
		/// false.
		/// </summary>
		public void ResetAll()
		{
			RunErrors = null;
			ValidationErrors = null;
			RunWarnings = null;
			ValidationWarnings = null;
		}

		private void UpdateCanShowWarning()
		{
			// Errors take precedence: any error hides the warning display, even when warnings
			// exist.
			ShowWarning = FirstError == null && FirstWarning != null;
		}
	}
}
