/*
 * Packs a method call into a ValueSet and unpacks it on the other side. The sending constructor
 * writes the method name under MethodName and each argument under Parameter0, Parameter1 and so
 * on. The receiving constructor reads that name, finds a public instance method with it on the
 * first registered object that has one, and rebuilds the arguments by position. Values whose type
 * lies exactly in the System namespace travel as they are, while any other type, including one
 * from System.Collections.Generic, is sent as an XmlSerializer string and read back using the
 * declared type. The result returns under the return key, and ParseResponseMessage turns it into
 * T.
 */
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Windows.ApplicationModel.AppService;
using Windows.Foundation.Collections;

namespace Quavilor.ApplicationModel.AppService
{
    public class MessageContainer
    {
        private const string SystemNameSpace = "System";
        /// <summary>
        /// These three fields are set only by the receiving constructor when a method is found.
        /// Otherwise they stay null, and InvokeMethod then returns null.
        /// </summary>
        private object _selectedInstance = null;
        private MethodInfo _methodInfo = null;
        private Type _returnType = null;
        public IPropertySet Message { get; private set; }
        public string MethodName { get; private set; }
        public object[] Parameters { get; private set; }

        private readonly string ParameterKeyPrefix = "Parameter";
        private readonly string MethodNameKey = "MethodName";
        private readonly string ReturnKey = "return";

        public MessageContainer(IPropertySet message, List<object> instances)
        {
            Message = message;
            // The last MethodName entry wins; if there is none, the name is null and no method
            // matches.
            MethodName = message.Where(x => x.Key.Equals(MethodNameKey)).LastOrDefault().Value as string;

            foreach (var instance in instances)
            {
                var instanceType = instance.GetType();
                // Static, non-public and object-declared methods are excluded. Overloads are not
                // told apart: the first method with the name is taken.
                _methodInfo = instanceType.GetRuntimeMethods().FirstOrDefault(x => x.IsPublic && !x.IsStatic && x.DeclaringType != typeof(object) && x.Name.Equals(MethodName));

                if (_methodInfo != null)
                {
                    _selectedInstance = instance;
                    _returnType = _methodInfo.ReturnType;
                    // Reads the arguments by position, using the found method's declared parameter
                    // types.
                    Parameters = GetParameters(message, _methodInfo.GetParameters());
                    break;
                }
            }
        }

        private object[] GetParameters(IPropertySet message, ParameterInfo[] parameterInfos)
        {
            try
            {
                // Runs only while Parameters is unset. A method without parameters leaves it null,
                // which Invoke accepts as an empty argument list.
                if (Parameters == null)
                {
                    if (parameterInfos.Length > 0)
                    {
                        Parameters = new object[parameterInfos.Length];
                    }

                    for (int i = 0; i < parameterInfos.Length; ++i)
                    {
                        // A missing ParameterN entry yields a null argument.
                        var parameter = message.Where(x => x.Key.Equals(ParameterKeyPrefix + i.ToString())).FirstOrDefault().Value;
                        var parameterType = parameterInfos[i].ParameterType;

                        // Only declared types outside System are expected as XML text. For
                        // example, a parameter of a user type arrives as a string and is
                        // deserialized, while an int arrives as it is.
                        if (parameterType.Namespace != SystemNameSpace && parameter != null)
                        {
                            parameter = ConvertXmlToParameter(parameter as string, parameterType);
                        }

                        Parameters[i] = parameter;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure leaves the array partly filled, and it is returned as it stands.
                LogManager.Instance.Write("Exception : " + ex?.ToString());
            }

            return Parameters;
        }

        public MessageContainer(string methodName, params object[] parameters)
        {
            MethodName = methodName;
            Parameters = parameters;
            Message = CreateMessage(methodName, parameters);
        }

        private IPropertySet CreateMessage(string methodName, object[] parameters)
        {
            ValueSet message = new ValueSet();

            try
            {
                message.Add(MethodNameKey, methodName);

                // Without arguments, the message carries only the method name.
                if (parameters == null)
                {
                    return message;
                }

                for (int i = 0; i < parameters.Length; ++i)
                {
                    object parameter = parameters[i];

                    if (parameter != null)
                    {
                        Type parameterType = parameter.GetType();

                        // Uses the runtime type of the value, whereas the receiver deserializes
                        // with the declared parameter type.
                        if (parameterType.Namespace != SystemNameSpace)
                        {
                            parameter = ConvertParameterToXml(parameter, parameterType);
                        }
                    }

                    // Null arguments are stored under their key without conversion, so later
                    // positions stay aligned.
                    message.Add(ParameterKeyPrefix + i.ToString(), parameter);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex?.ToString());
            }

            return message;
        }

        /// <summary>
        /// Copies the entries into a fresh ValueSet, leaving Message unchanged.
        /// </summary>
        public ValueSet ToValueSet()
        {
            ValueSet valueSet = new ValueSet();

            foreach (var item in Message)
            {
                valueSet.Add(item);
            }

            return valueSet;
        }

        /// <summary>
        /// The reply holds a return entry, which is null for void methods, unknown methods or
        /// failed calls.
        /// </summary>
        public ValueSet InvokeMethodReturnValueSet()
        {
            ValueSet valueSet = new ValueSet();
            object returnValue = InvokeMethod();
            valueSet.Add(ReturnKey, returnValue);
            return valueSet;
        }

        private object InvokeMethod()
        {
            object returnValue = null;

            try
            {
                if (_selectedInstance != null)
                {
                    if (_methodInfo != null)
                    {
                        // Void methods start on a pool task that is not awaited, so the reply goes
                        // out without waiting for them and carries null.
                        if (_returnType == typeof(void))
                        {
                            Task.Run(new Action(() => { returnValue = _methodInfo?.Invoke(_selectedInstance, Parameters); }));
                        }
                        else
                        {
                            returnValue = _methodInfo?.Invoke(_selectedInstance, Parameters);

                            // Results whose type lies outside System are sent as XML text, the
                            // same way parameters travel.
                            if (_returnType?.GetTypeInfo()?.Namespace != SystemNameSpace && _returnType != null)
                            {
                                returnValue = ConvertParameterToXml(returnValue, _returnType);
                            }
                        }
                    }
                }
                else
                {
                    LogManager.Instance.Write("Selected instance is null.");
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex?.ToString());
            }

            return returnValue;
        }

        public T ParseResponseMessage<T>(IPropertySet responseMessage, T defaultReturnValue)
        {
            // Action 또는 response message가 empty인 경우에는 null이긴하지만 잘못된 경우는 아니다.
            // Func의 response message가 empty인 경우는 잘못된 경우이다.
            T returnValue = defaultReturnValue;
            object ret = null;

            // A non-null message without a return entry gives back the default; a null message
            // continues with ret as null.
            if (responseMessage != null && !responseMessage.TryGetValue(ReturnKey, out ret))
            {
                LogManager.Instance.Write("Return value is null.");
                return returnValue;
            }

            Type returnType = typeof(T);

            // For such types ret must be XML text. A null or non-string ret makes deserialization
            // fail, which is logged and yields null.
            if (returnType.Namespace != SystemNameSpace)
            {
                returnValue = (T)ConvertXmlToParameter(ret as string, returnType);
            }
            else
            {
                if (ret != null)
                {
                    // This is a direct cast, so ret must already be exactly T; for example, an int
                    // reply read as long throws InvalidCastException.
                    returnValue = (T)ret;
                }
            }

            return returnValue;
        }     

        internal string ConvertParameterToXml(object value, Type valueType)
        {
            // Returned as an empty string when serialization fails.
            string retVal = string.Empty;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlSerializer serializer = new XmlSerializer(valueType);
                    serializer.Serialize(ms, value);

                    // Rewinds the stream so the reader starts at the beginning of the serialized
                    // text.
                    ms.Position = 0;
                    using (StreamReader sr = new StreamReader(ms))
                    {
                        retVal = sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex?.ToString());
            }

            return retVal;
        }

        internal object ConvertXmlToParameter(string xmlString, Type parameterType)
        {
            // Stays null on any failure, including a null input string.
            object retVal = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(parameterType);

                using (var stringReader = new StringReader(xmlString))
                {
                    retVal = serializer.Deserialize(stringReader);
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex?.ToString());
            }

            return retVal;
        }
    }
}
