/*
 * Wraps the app's ApplicationData.Current.LocalSettings.Values store with static get, set and
 * remove helpers keyed by setting name. Each helper catches any exception, logs its stack trace
 * and message through LogManager and does not rethrow, so a failed read gives null and a failed
 * write or removal passes silently.
 */
using System;
using Windows.Storage;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Storage
{
    /// <summary>
    /// 환경 설정값을 관리한다.
    /// </summary>
    public sealed class LocalSettings
    {
        /// <summary>
        /// 로컬 설정 값을 가져온다.
        /// </summary>
        /// <param name="settingName"></param>
        /// <returns></returns>
        public static object GetLocalSettings(string settingName)
        {
            try
            {
                if (ApplicationData.Current.LocalSettings.Values.ContainsKey(settingName))
                {
                    return ApplicationData.Current.LocalSettings.Values[settingName];
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.StackTrace);
                LogManager.Instance.Write(ex.Message);

            }

            // Reached both when the key is absent and when the read threw, so callers cannot tell
            // those cases apart.
            return null;
        }
        /// <summary>
        /// 로컬 설정 값을 갱신한다.
        /// </summary>
        /// <param name="settingName"></param>
        /// <param name="value"></param>
        public static void SetLocalSettings(string settingName, object value)
        {
            try
            {
                // The indexer adds the key when absent and replaces the stored value otherwise.
                ApplicationData.Current.LocalSettings.Values[settingName] = value;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.StackTrace);
                LogManager.Instance.Write(ex.Message);
            }
        }
        /// <summary>
        /// 설정값 제거
        /// </summary>
        /// <param name="settingName"></param>
        public static void RemoveLocalSettings(string settingName)
        {
            try
            {
                // The bool that Remove returns is discarded, so removing an absent key passes
                // silently.
                ApplicationData.Current.LocalSettings.Values.Remove(settingName);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write(ex.StackTrace);
                LogManager.Instance.Write(ex.Message);
            }
        }
    }
}
