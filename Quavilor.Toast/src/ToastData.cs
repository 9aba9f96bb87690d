/*
 * Turns a set of toast settings into the XML text of a toast notification. Callers fill the public
 * properties and lists, then call GetToastXmlString. That method builds a fresh root element and
 * sets its attributes from the launch, duration, activation and scenario settings. It then appends
 * the visual, audio and actions children in that order. The root element lives in a private field
 * shared by the builder methods, so they only work after CreateToast has assigned it, and enum
 * values are written as their names with the first letter lowered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Quavilor.Toast
{
    public class ToastData
    {
        #region fields

        // Toast
        private const string ToastXmlName = "toast";
        private const string LaunchXmlName = "launch";
        private const string DurationXmlName = "duration";
        private const string ActivationTypeXmlName = "activationType";
        private const string ScenarioXmlName = "scenario";

        // Visual
        private const string VisualXmlName = "visual";
        private const string BindingXmlName = "binding";
        private const string BindingTemplateXmlName = "template";
        private const string BindingTemplateToastGenericXmlValue = "ToastGeneric";
        private const string TextXmlName = "text";
        private const string ImageXmlName = "image";
        private const string ImagePlacementXmlName = "placement";

        // Media
        private const string MediaSourceXmlName = "src";

        // Audio
        private const string AudioXmlName = "audio";
        private const string AudioLoopXmlName = "loop";
        private const string AudioSilentXmlName = "silent";
        private const string TrueXmlValue = "true";

        // Actions
        private const string ActionsXmlName = "actions";
        private const string ActionXmlName = "action";
        private const string InputXmlName = "input";
        private const string IdXmlName = "id";
        private const string TypeXmlName = "type";
        private const string PlaceHolderContentXmlName = "placeHolderContent";
        private const string TitleXmlName = "title";
        private const string DefaultInputXmlName = "defaultInput";
        private const string SelectionXmlName = "selection";
        private const string ContentXmlName = "content";
        private const string ArgumentsXmlName = "arguments";
        private const string ImageUriXmlName = "imageUri";
        private const string HintInputIdXmlName = "hint-inputId";

        /// <summary>
        /// Body text lines longer than this many characters are cut by GetBodyStringForToast; the
        /// title is not cut.
        /// </summary>
        private const int MaximumToastTextLength = 100;

        // MSDN specs for Toast Notification
        // See https://msdn.microsoft.com/en-us/library/windows/apps/hh761494.aspx 

        private XElement toast;

        #endregion

        #region properties

        public string LaunchArgs { get; set; }
        public DurationOption Duration { get; set; }
        public ActivationTypeOption LaunchType { get; set; }
        public ScenarioOption Scenario { get; set; }

        /// <summary>
        /// NotfitcationContent.Visual
        /// </summary>
        /// <value>The title text.</value> 
        public string TitleText { get; set; }
        public List<string> BodyStrings { get; set; }
        public List<ToastImage> Images { get; set; }

        // Actions
        public List<ToastAction> Actions { get; set; }
        public ToastInput Input { get; set; }
        public ToastSound Audio { get; set; }

        #endregion

        /// <summary>
        /// The lists start empty and the activation type defaults to Background. A new instance
        /// therefore produces activationType="background" and scenario="default", with no duration
        /// attribute.
        /// </summary>
        public ToastData()
        {
            Initialize();
            LaunchType = ActivationTypeOption.Background;
        }

        private void Initialize()
        {
            // The lists are created empty so the build loops can iterate them without null checks
            // when nothing was added.
            BodyStrings = new List<string>();
            Images = new List<ToastImage>();
            Actions = new List<ToastAction>();
        }

        //utilities
        public string GetToastXmlString()
        {
            // Each call discards any earlier element and rebuilds from the current property
            // values, so properties changed between calls show up in the output. CreateToast must
            // run first because the build methods add to the element it assigns.
            CreateToast();
            BuildElements();

            return toast.ToString();
        }

        private void CreateToast()
        {
            toast = new XElement(ToastXmlName);
            SetLaunchArgs();
            SetDuration();
            SetActivationType();
            SetScenario();
        }


        private void SetLaunchArgs()
        {
            // Null or empty launch arguments leave the launch attribute out entirely.
            if (!string.IsNullOrEmpty(LaunchArgs))
            {
                toast.Add(new XAttribute(LaunchXmlName, LaunchArgs));
            }
        }

        private void SetDuration()
        {
            // Short duration is left implicit; only Long writes the attribute, as duration="long".
            if (Duration == DurationOption.Long)
            {
                toast.Add(new XAttribute(DurationXmlName, FirstCharToLower(Duration.ToString())));
            }  
        }

        private void SetActivationType()
        {
            // Written on every toast, unlike the launch and duration attributes.
            toast.Add(new XAttribute(ActivationTypeXmlName, FirstCharToLower(LaunchType.ToString())));
        }

        private void SetScenario()
        {
            toast.Add(new XAttribute(ScenarioXmlName, FirstCharToLower(Scenario.ToString())));
        }

        private void BuildElements()
        {
            // This call order sets the child order in the output: visual, then audio, then
            // actions.
            BuildVisualElement();
            BuildAudioElement();
            BuildActionsElement();
        }

        // <visual> => <binding> => <text>, <image>
        private void BuildVisualElement()
        {
            var visual = new XElement(VisualXmlName);

            var binding = new XElement(BindingXmlName);
            // The binding always uses the ToastGeneric template. A non-empty title becomes the
            // first text element, followed by one text element per body string in list order, then
            // one image element per image.
            binding.Add(new XAttribute(BindingTemplateXmlName, BindingTemplateToastGenericXmlValue));
            if (!string.IsNullOrEmpty(TitleText))
            {
                binding.Add(new XElement(TextXmlName, TitleText));
            }

            foreach (var bodyText in BodyStrings)
            {
                binding.Add(new XElement(TextXmlName, GetBodyStringForToast(bodyText)));
            }

            foreach (var image in Images)
            {
                var imageXml = new XElement(ImageXmlName);
                // Placement is written as the lowered enum name, for example Hero becomes "hero"
                // and AppLogoOverride becomes "appLogoOverride".
                imageXml.Add(new XAttribute(ImagePlacementXmlName, FirstCharToLower(image.Placement.ToString())));
                imageXml.Add(new XAttribute(MediaSourceXmlName, image.Source));

                binding.Add(imageXml);
            }

            visual.Add(binding);

            toast.Add(visual);
        }

        /// <summary>
        /// Cuts a body string to at most 100 characters without splitting a UTF-16 surrogate pair.
        /// A 150-character string normally keeps its first 100 characters. If the character at
        /// index 99 is a high surrogate, whose low half sits at index 100, it keeps 99 instead so
        /// the pair is dropped whole. Strings of 100 characters or fewer, including empty ones,
        /// come back unchanged.
        /// </summary>
        string GetBodyStringForToast(string bodyText)
        {
            if (bodyText.Length <= MaximumToastTextLength)
                return bodyText;
            else
            {
                if (!Char.IsHighSurrogate(bodyText[MaximumToastTextLength - 1]))
                    return bodyText.Substring(0, MaximumToastTextLength);
                else
                    return bodyText.Substring(0, MaximumToastTextLength - 1);
            }
        }

        private void BuildAudioElement()
        {
            // No Audio object means no audio element. An Audio object with no source and both
            // flags false still yields an empty audio element.
            if (Audio == null) return;

            var audio = new XElement(AudioXmlName);
            if (!string.IsNullOrEmpty(Audio.Source))
            {
                audio.Add(new XAttribute(MediaSourceXmlName, Audio.Source));
            }
            if (Audio.IsLoop)
            {
                audio.Add(new XAttribute(AudioLoopXmlName, TrueXmlValue));
            }

            if (Audio.IsSilent)
            {
                audio.Add(new XAttribute(AudioSilentXmlName, TrueXmlValue));
            }

            toast.Add(audio);
        }

        // <actions> => <action>, <input>
        private void BuildActionsElement()
        {
            // With no actions the whole actions element is skipped, so an Input set without any
            // action is not written either.
            if (Actions.Count <= 0) return;

            var actionsElement = new XElement(ActionsXmlName);

            // The input is added before the actions, so it comes first inside the actions element.
            if (Input != null)
            {
                var input = new XElement(InputXmlName);
                input.Add(new XAttribute(IdXmlName, Input.Id));
                input.Add(new XAttribute(TypeXmlName, FirstCharToLower(Input.Type.ToString())));
                if (!string.IsNullOrEmpty(Input.PlaceHolderContent))
                {
                    input.Add(new XAttribute(PlaceHolderContentXmlName, Input.PlaceHolderContent));
                }
                if (!string.IsNullOrEmpty(Input.Title))
                {
                    input.Add(new XAttribute(TitleXmlName, Input.Title));
                }
                if (!string.IsNullOrEmpty(Input.DefaultInput))
                {
                    input.Add(new XAttribute(DefaultInputXmlName, Input.DefaultInput));
                }

                // Selections are written only for Selection-type inputs; any selections on a Text
                // input are ignored.
                if (Input.Type == InputTypeOption.Selection)
                {
                    foreach (var selection in Input.Selections)
                    {
                        var selectionElementt = new XElement(SelectionXmlName);
                        selectionElementt.Add(new XAttribute(IdXmlName, selection.Id));
                        selectionElementt.Add(new XAttribute(ContentXmlName, selection.Content));
                        input.Add(selectionElementt);
                    }
                }

                actionsElement.Add(input);
            }

            foreach (var action in Actions)
            {
                var actionElement = new XElement(ActionXmlName);
                actionElement.Add(new XAttribute(ContentXmlName, action.Content));
                actionElement.Add(new XAttribute(ArgumentsXmlName, action.ActionArgs));
                // Each action always gets content, arguments and activationType attributes; the
                // image URI and hint input id are added only when non-empty.
                actionElement.Add(new XAttribute(ActivationTypeXmlName, FirstCharToLower(action.ActionType.ToString())));

                if (!string.IsNullOrEmpty(action.ImageUri))
                {
                    actionElement.Add(new XAttribute(ImageUriXmlName, action.ImageUri));
                }

                if (!string.IsNullOrEmpty(action.HintInputId))
                {
                    actionElement.Add(new XAttribute(HintInputIdXmlName, action.HintInputId));
                }

                actionsElement.Add(actionElement);
            }

            toast.Add(actionsElement);
        }
        /// <summary>
        /// Lowers the first character of an enum name so it matches the XML attribute values, for
        /// example "Long" becomes "long" and "IncomingCall" becomes "incomingCall".
        /// </summary>
        private string FirstCharToLower(string value)
        {
            return value.Replace(value.First(), Char.ToLower(value.First()));
        }
    }

}
