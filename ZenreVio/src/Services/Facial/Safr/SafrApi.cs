/*
 * Client for the face-recognition REST service. It submits photos to identify, register or
 * re-enroll faces, looks people up by an "org_contact" external id, deletes people, updates their
 * details and downloads their stored face image. Credentials and directory are taken from the
 * integration settings at construction, and each call builds its request through
 * CreateRequestMessage for the shared headers. The photo operations all go through SubmitPhoto and
 * differ only in its insert and update flags. Registration chains SubmitPhoto with
 * UpdatePersonDetails. Most methods turn a non-success HTTP status into a null or false result
 * rather than an exception.
 */
using DAEIOBoard;
using ZenreVio.Classes;
using ZenreVio.Services.Facial.Safr.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Collections.Generic;

namespace ZenreVio.Services.Facial.Safr
{
    public class SafrApi
    {
        public static class QualityThresholds
        {
            public const double CenterPose = 0.59;
            public const double Sharpness = 0.4;
            public const double Contrast = 0.45;
        }

        private readonly string _userName;
        private readonly string _password;
        private readonly string _directory;
        private readonly string _apiBaseUrl = "https://covi.real.com";
        private readonly string _objApiBaseUrl = "https://cvos.real.com";

        public SafrApi()
        {
            // The "as" cast yields null for any other integration type, so a differently
            // configured integration fails here the same way as none at all.
            var safrSettings = DASettings.FacialRecognitionIntegration as IntegrationSettingSafr;
            if (safrSettings == null)
            {
                throw new Exception("No Facial Recognition Integration found. Please specify the integration to use in Settings -> System.");
            }

            _userName = safrSettings.UserName;
            _password = safrSettings.Password;
            _directory = safrSettings.Directory;
        }

        public async Task<IdentifiedFaceResponse> IdentifyFaceFromImage(string imageFilePath)
        {
            return await SubmitPhoto(imageFilePath);
        }

        public async Task<string> Register(string imageFilePath, UpdatePersonRequest person)
        {
            var response = await SubmitPhoto(imageFilePath, insert: true);
            // Only a face the service flags with NewId counts as registered. A match to an
            // existing person returns null and updates nothing.
            if (response != null && response.IdentifiedFaces.Count > 0 && response.IdentifiedFaces[0].NewId)
            {
                var identifiedFace = response.IdentifiedFaces[0];
                await UpdatePersonDetails(identifiedFace.PersonId, person);
                return identifiedFace.PersonId;
            }
            return null;
        }

        public async Task<bool> Unregister(string personId)
        {
            var url = new Uri(_apiBaseUrl + "/people/" + personId);
            var request = CreateRequestMessage(HttpMethod.Delete, url);
            var client = new HttpClient();
            var response = await client.SendAsync(request);
            return response.IsSuccessStatusCode;
        }

        public async Task<bool> UpdateFaceId(string personId, string imageFilePath)
        {
            var response = await SubmitPhoto(imageFilePath, update: true);
            // Success means exactly one face was found and it resolved to the given person. No
            // face, several faces or a different match all give false.
            return response != null && response.IdentifiedFaces.Count == 1 && response.IdentifiedFaces[0].PersonId == personId;
        }

        public async Task<Person> GetPersonByContactSys(int contactSys)
        {
            // Joins the configured organization number and the contact number in the same form
            // UpdatePersonRequest sends: 42 and 1007 give "42_1007".
            string externalId = String.Format("{0}_{1}", DASettings.OrganizationSys, contactSys);

            var url = new Uri(_apiBaseUrl + "/people/external/" + externalId);
            var request = CreateRequestMessage(HttpMethod.Get, url);
            var client = new HttpClient();
            var response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            string json = await response.Content.ReadAsStringAsync();
            var peopleResponse = JsonConvert.DeserializeObject<PeopleResponse>(json);
            // No match yields null.
            if (peopleResponse == null || peopleResponse.People.Count == 0)
                return null;

            // Duplicate records throw, so callers never act on an arbitrary one of several people.
            if (peopleResponse.People.Count > 1)
                throw new InvalidOperationException("More than one record found for this person. Contact Administrator");

            return peopleResponse.People[0];
        }

        public async Task<BitmapImage> DownloadFaceImage(string personId)
        {
            var url = new Uri(_objApiBaseUrl + "/person/" + personId + "/face");
            // Only this call sends the password Base64-encoded in the authorization header; the
            // others send it as stored.
            var request = CreateRequestMessage(HttpMethod.Get, url, base64EncodePassword: true);
            var client = new HttpClient();
            var response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad decodes the whole image during EndInit, so the response stream can be
                // disposed when the using block ends. Freeze then makes the bitmap usable from
                // threads other than the one that created it.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        private async Task<IdentifiedFaceResponse> SubmitPhoto(string imageFilePath, bool insert = false, bool update = false)
        {
            var queryParams = new Dictionary<string, object> {
                    {"insert", insert}, // Tells API to search and return the face if it already exists or insert it as a new face if loook like a new face
                    {"update", update},
                    {"merge", false},
                    {"detect-age", true},
                    {"detect-gender", true}
                };

            // Lower-casing turns the C# booleans "True" and "False" into "true" and "false". For
            // Register this gives
            // insert=true&update=false&merge=false&detect-age=true&detect-gender=true.
            string queryString = string.Join("&", queryParams.Select(x => $"{x.Key}={x.Value}")).ToLower();

            var url = new Uri(_apiBaseUrl + "/people?" + queryString);
            // Disposing the request also disposes its content, which closes the image file.
            using var requestMessage = CreateRequestMessage(HttpMethod.Post, url);
            requestMessage.Content = new StreamContent(File.OpenRead(imageFilePath));
            var client = new HttpClient();
            var response = await client.SendAsync(requestMessage);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            string json = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<IdentifiedFaceResponse>(json);
        }

        public async Task<bool> UpdatePersonDetails(string personId, UpdatePersonRequest person)
        {
            var url = new Uri(_apiBaseUrl + "/people/" + personId);
            var request = CreateRequestMessage(HttpMethod.Put, url);
            // Serialized with camel-case names, so the computed externalId goes out alongside
            // firstName, lastName, contactSys, validationEmail and validationPhone.
            request.Content = new StringContent(JsonConvert.SerializeObject(person, new JsonSerializerSettings
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            }), Encoding.UTF8, "application/json");

            var client = new HttpClient();
            var response = await client.SendAsync(request);
            return response.IsSuccessStatusCode;
        }

        private HttpRequestMessage CreateRequestMessage(HttpMethod method, Uri uri, string directory = null, bool base64EncodePassword = false)
        {
            // Falls back to the configured directory when none is passed. The same value then
            // fills all five directory, site and source headers.
            directory = directory ?? _directory; 
            var password = base64EncodePassword ? Base64EncodeDecodeHelper.Base64Encode(_password) : _password;
            var requestMessage = new HttpRequestMessage 
            {
                Method = method,
                RequestUri = uri,
                Headers = {
                        { HttpRequestHeader.Accept.ToString(), "application/json;charset=UTF-8" },
                        { "X-RPC-DIRECTORY", directory },
                        { "X-RPC-SITE", directory },
                        { "X-RPC-SITE-BASE64", directory },
                        { "X-RPC-SOURCE", directory },
                        { "X-RPC-SOURCE-BASE64", directory },
                        { "X-RPC-AUTHORIZATION", _userName + ":" + password },
                    }
            };
            
            return requestMessage;
        }
    }

}
