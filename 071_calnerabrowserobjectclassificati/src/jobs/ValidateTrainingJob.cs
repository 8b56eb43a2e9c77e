/*
 * Background job that checks whether each class of a training can be trained with the chosen
 * features. Callers set Features and Classes first and read the per-class and per-object flags and
 * tooltips afterwards. Run settles the cases with no objects or no features without computing
 * anything. Otherwise each object that is not missing gets every feature instantiated, and a
 * missing or NaN value marks both the object and its class untrainable. IsTrainable then combines
 * the outcome.
 */
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.machinelearning.core.oc;
using calnera.objectstore.features;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.objectclassification.jobs
{
	class ValidateTrainingJob : DocumentJob
	{		
		public List<Feature> Features { get; set; }
		public List<ValidationJobClass> Classes { get; set; }
		public string ErrorTooltip { get; set; }

		public bool IsTrainable
		{ 
			get
			{
				// Needs at least one feature and all classes trainable. An empty class list with
				// features counts as trainable.
				bool trainable = Features.Count > 0;
				foreach (var classes in Classes)
				{
					trainable &= classes.IsTrainable;
				}		
				return trainable;
			} 
		}


		public Object Family { get; set; }
		public bool NeedsSaving { get; set; }

		public string HistoryEntry { get; set; }

		/// <summary>
		/// Creates a ValidateTrainingJob for a given Document
		/// </summary>
		/// <param name="document">Has to exist</param>
		public ValidateTrainingJob(Document document): base(document)
		{
			Name = "Validate classes";
			ErrorTooltip = "";
		}

		public override JobResult run(IProgressMonitor monitor)
		{
			var objects = Classes.SelectMany(c => c.Objects);
			// With no objects in any class, every class is marked untrainable and the job still
			// succeeds.
			if (objects == null || !objects.Any())
			{
				foreach (var c in Classes)
					c.IsTrainable = false;
				return JobResult.SUCCESS;
			}

			if (Features == null || Features.Count == 0)
			{
				foreach (var c in Classes)
				{
					c.ErrorTooltip = "Class cannot be trained due to an empty feature set.";
					c.IsTrainable = false;
				}
				// Objects stay trainable here, so the class flags and tooltips alone report the
				// empty feature set.
				foreach (var o in objects)
					o.IsTrainable = true;

				return JobResult.SUCCESS;
			}

			return validateClasses(monitor);			
		}

		private JobResult validateClasses(IProgressMonitor monitor)
		{
			var featureDescriptors = Features.Select(f => f.FeatureDescriptor).ToList();
			JobResult result = JobResult.SUCCESS;
			using (IFeatureContext context = FeatureContextFactory.ForDocument(Document, false, featureDescriptors))
			{
				try
				{
					// Total steps are objects times features. For example, classes with 3 and 2
					// objects and 4 features give 20. Missing objects and early exits skip Worked,
					// so the total may not be reached.
					int objectCount = Classes.Sum(c => c.Objects.Count) * Features.Count;
					monitor.BeginTask(objectCount);
					foreach (var clazz in Classes)
					{
						// Each class starts trainable, and any failing object clears the flag.
						clazz.IsTrainable = true;
						if (clazz.Objects.Count == 0)
						{
							clazz.IsTrainable = false;
							continue;
						}
						else
						{
							foreach (var obj in clazz.Objects)
							{
								obj.IsTrainable = true;
								if (monitor.IsCanceled)
								{
									clazz.IsTrainable = false;
									clazz.ErrorTooltip = "Class validation cancelled.";
									result = JobResult.CANCELLED;
									// Leaves only this class's loop. The next class hits the same
									// check on its first object and is marked cancelled too.
									break;								
								}
								if (obj.IsMissing)
								{
									obj.IsTrainable = false;
									clazz.IsTrainable = false;
									clazz.ErrorTooltip = "Class cannot be trained. Objects are missing.";
								}
								else
								{
									validateObject(obj, clazz, monitor, context);
								}
							}
						}
					}
				}
				catch (Exception)
				{
					// Flags already set before the exception remain as they are.
					result = JobResult.FAILED;
				}
				finally
				{
					monitor.Done();
				}
			}
			return result;
		}

		private void validateObject(ValidationJobObject obj, ValidationJobClass ocClass, IProgressMonitor monitor,  IFeatureContext context)
		{
			foreach (var f in Features)
			{
				if (monitor.IsCanceled)
					return;

				IFeature feature = f.FeatureDescriptor?.CreateInstance(context, obj.Id, monitor.Token);

				// A feature that cannot be created, or whose value is NaN, fails the object.
				if (feature == null || double.IsNaN(feature.GetDoubleValue(f.ValueIndex)))
				{
					obj.IsTrainable = false;
					ocClass.IsTrainable = false;
					ocClass.ErrorTooltip = "Class cannot be trained. Features cannot be applied to all objects.";
					// Stops at the first failing feature, so the remaining features add no
					// progress.
					return;
				}
				monitor.Worked();
			}
		}


		/// <summary>
        /// Checks if job object this object can run on a job cue with a given family. 
        /// </summary>
        /// <param name="family">Wildcard reference</param>
        /// <returns>true if same family, else false</returns>
        public override bool belongsTo(object family)
        {
            // Uses Equals on Family, so Family must be set before the job is queued.
            if (Family.Equals(family))
                return true;
            else
                return false;
        }
	}
	/// <summary>
	/// A class's Id and a copy of its objects' ids and missing state, holding the validation
	/// results for that class.
	/// </summary>
	internal class ValidationJobClass
	{
		public Guid Id;
		public List<ValidationJobObject> Objects = new List<ValidationJobObject>();
		public string ErrorTooltip = "";
		public bool IsTrainable = true;

		public ValidationJobClass(Guid id, ICollection<model.ObjectItemModel> objects)
		{
			Id = id;
			foreach (var o in objects)
				Objects.Add(new ValidationJobObject(o.Id, o.IsMissing));
		}
	}

	/// <summary>
	/// Per-object input and result: the object's Id, whether it is missing, and whether it passed
	/// validation.
	/// </summary>
	internal class ValidationJobObject
	{
		public long Id;
		public bool IsTrainable = true;
		public bool IsMissing;

		public ValidationJobObject(long id, bool isMissing)
		{
			Id = id;
			IsMissing = isMissing;
		}
	}
}
