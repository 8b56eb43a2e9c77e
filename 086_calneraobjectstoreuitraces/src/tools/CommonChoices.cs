/*
 * Defines three choice options for the trace tool, each tied through its base class to a named
 * model property: the semantic type of the selected points, the pick proximity setting, and the
 * working channel. The semantic type choice reads and writes the selection through the tool's
 * action support object. The channel choice builds its labels and icons from the model's working
 * scope, and rebuilds them whenever that scope changes. Hosts then see the new channel list and
 * the new value together.
 */
using calnera.shareui.tools.actions;
using calnera.objectstore;
using calnera.objectstoreui.traces.preferences;
using System;
using System.Linq;
using System.ComponentModel;
using calnera.objectstore.edit.trace;
using calnera.ImageAbstraction;

namespace calnera.objectstoreui.traces.tools
{
    public class SemanticTypeChoice : TraceToolEnumChoiceOption<SemanticTypeUI>
    {
        /// <summary>
        /// Bound to the model's "SelectedPoints" property, so a change in the selection is what
        /// reaches OnModelPropertyChanged below.
        /// </summary>
        public SemanticTypeChoice(TraceTool tool) : base(tool, "SelectedPoints") { }

        /// <summary>
        /// Reports the current Value again on every model change, because the selection, and with
        /// it the shared semantic type, may now be different.
        /// </summary>
        protected override void OnModelPropertyChanged(PropertyChangedEventArgs e = null)
        {
            OnValueChanged(Value);
        }

        public override int[] Choices
        {
            get
            {
                // With the preference off, only Unknown and Normal are offered. A point whose type
                // is something else still reports that type through Value.
                if (TracePreferences.ShowAllSemanticTypes)
                    return base.Choices;
                else
                    return new int[] { (int)SemanticTypeUI.Unknown, (int)SemanticTypeUI.Normal };
            }
        }

        public override string Label
        {
            get { return "Semantic Type"; }
        }

        public override string Tooltip
        {
            get { return "Change the semantic type of one or several points."; }
        }

        public override System.Drawing.Image Icon
        {
            get
            {
                return Properties.Resources.semantic_type_icon_16;
            }
        }

        public override ActionCategory Category
        {
            get { return ActionCategories.Convert; }
        }

        public override int Priority
        {
            get { return 5; }
        }

        public override int Value
        {
            get
            {
                // The action support merges the types of all selected points into one result,
                // which is handed out as its integer code.
                var result = this.GetActionSupport().GetSemanticType(this.GetModel().SelectedPoints);
                return (int)result;
            }
            set
            {
                // The integer is narrowed to byte before the cast to SemanticType, so only codes
                // from 0 to 255 pass through unchanged.
                this.GetActionSupport().SetSemanticType(this.GetModel().SelectedPoints, (SemanticType)((byte)value));
            }
        }

        public override bool SortedByName => true;

        public override bool Enabled
        {
            // Count() walks the whole selection, and the option is enabled once it finds at least
            // one point.
            get { return this.GetModel().SelectedPoints.Count() > 0; }
        }
    }

    public class PickProximityChoice : TraceToolEnumChoiceOption<PickProximityValue>
    {
        public PickProximityChoice(TraceTool tool) : base(tool, "PickProximity") { }

        public override string Label { get { return "Pick Proximity"; } }

        public override ActionCategory Category { get { return ActionCategories.Settings; } }

        /// <summary>
        /// Always enabled, whatever the selection.
        /// </summary>
        public override bool Enabled => true;
    }


    public class WorkingChannelChoice : TraceToolModelChoiceOption
    {
        private string[] m_channels;
        private System.Drawing.Image[] m_channelIcons;


        /// <summary>
        /// UpdateChoices runs before the handler is attached, so the arrays exist before any call
        /// to Choices or NameOfChoice.
        /// </summary>
        public WorkingChannelChoice(TraceTool tool) : base(tool, "WorkingChannel")
        {
            UpdateChoices();

            this.GetModel().PropertyChanged += (s, e) => {
                // Only a change of WorkingScope rebuilds the list. The arrays are rebuilt before
                // the notification so that listeners read the new channels.
                if (e.PropertyName.Equals("WorkingScope"))
                {
                    UpdateChoices();
                    OnModelPropertyChanged();
                }
            };
        }

        private void UpdateChoices()
        {
            var workingScope = this.GetModel().WorkingScope;
            // A missing scope gives zero channels, which leaves both arrays empty and Choices an
            // empty array.
            var numChannels = workingScope == null ? 0 : workingScope.Bounds.SizeC;
            System.Drawing.Size iconSize = new System.Drawing.Size(16, 16);

            m_channels = new string[numChannels];
            m_channelIcons = new System.Drawing.Image[numChannels];
            for (int c = 0; c < numChannels; c++)
            {
                var item = calnera.shareui.controls.ChannelIconProvider.GetItem(workingScope, c, iconSize);
                m_channels[c] = item.Label;
                m_channelIcons[c] = item.Icon;
            }
        }

        /// <summary>
        /// Choices are plain channel indices. For example, a scope with three channels gives {0, 1,
        /// 2}.
        /// </summary>
        public override int[] Choices => Enumerable.Range(0, m_channels.Length).ToArray();


        public override string Label { get { return "Tracing Channel"; } }

        public override System.Drawing.Image Icon => IconOfChoice(Value);


        public override string Tooltip => "Select a channel that provides intensity data for drawing and refinement.";

        public override string NameOfChoice(int choice)
        {
            // An index at or past the channel count gives null rather than a label.
            return choice < m_channelIcons.Length ? m_channels[choice] : null;
        }

        public override System.Drawing.Image IconOfChoice(int choice)
        {
            // An index at or past the channel count gives null rather than an icon.
            return choice < m_channelIcons.Length ? m_channelIcons[choice] : null;
        }

        public override bool ShowInToolbar => true;
        public override bool HiddenIfSingleChoice => true;
    }
}
