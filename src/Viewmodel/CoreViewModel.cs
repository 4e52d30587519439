/*
 * Base view model that resolves the REST client from the service provider and routes alerts,
 * action sheets and prompts through the current main page. It also shows short and long toasts and
 * keeps a static string-keyed settings store shared by every instance. The constructor copies the
 * "petition" entry into GlobalPetition, so a petition stored later is not seen by instances
 * already built.
 */
using System;
using MvvmHelpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using TalviBex.Data.Remote;
using TalviBex.Utils;
using TalviBex.Model;

namespace TalviBex.Viewmodel
{
    public class CoreViewModel : BaseViewModel
    {
        /// <summary>
        /// Static, so one store lives for the whole process; values are untyped and each reader
        /// casts them.
        /// </summary>
        private static readonly IDictionary<string, object> globalSettings = new Dictionary<string, object>();
        public IGrassrootsApi GrassrootsRestClient { get; }
        private Petition petition;

        public CoreViewModel()
        {
            GrassrootsRestClient = ServiceProvider.Current.GetRequiredService<IGrassrootsApi>();
            // A missing key yields null, while a stored value of another type makes this cast
            // throw.
            GlobalPetition = (Petition)GetGlobalProperty("petition");
        }

        public async Task displayAlert(string title, string message)
        {
            await Application.Current.MainPage.DisplayAlert(title, message, "OK");
        }

        public async Task<string> displayActionSheet(string title, string cancel, string destroy, params string[] options)
        {
            return await Application.Current.MainPage.DisplayActionSheet(title, cancel, destroy, options);
        }

        public async Task<bool> displayPrompt(string title, string message, string accept, string cancel)
        {
            // Resolves to true when the accept button is chosen and false for cancel.
            return await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
        }

        public void ShowToast(string message)
        {
            ServiceProvider.Current.GetRequiredService<IToastMessage>().ShortAlert(message);
        }

        public void ShowLongToast(string message)
        {
            ServiceProvider.Current.GetRequiredService<IToastMessage>().LongAlert(message);
        }

        public static object GetGlobalProperty(string propertyKey)
        {
            // Returns null for an unknown key instead of throwing.
            return globalSettings.TryGetValue(propertyKey, out var obj) ? obj : null;
        }

        public static void SetGlobalProperty(string propertyKey, object obj)
        {
            // Inserts or overwrites. AddGlobalProperty differs because its Dictionary.Add throws
            // ArgumentException on an existing key.
            globalSettings[propertyKey] = obj;
        }

        public static void AddGlobalProperty(string propertyKey, object obj)
        {
            globalSettings.Add(propertyKey, obj);
        }

        public static void RemoveGlobalProperty(string propertyKey)
        {
            // An unknown key is ignored.
            if (globalSettings.ContainsKey(propertyKey))
            {
                globalSettings.Remove(propertyKey);
            }
        }

        #region Properties

        public Petition GlobalPetition
        {
            get => petition;
            set => SetProperty(ref petition, value);
        }

        #endregion
    }
}
