/*
 * Uploads a set of printable parts to a remote print service and then creates a cart from them.
 * Prepare stores the parts and callbacks. Unity then runs Start as a coroutine; it uploads parts
 * flagged HasDispMap one at a time and the rest up to four at once. Each upload builds a JSON body
 * in a StringBuilder, posts it with an OAuth header through Post3DHubs, and records the returned
 * model id. When every part has an id, PostBasket posts the id list and stores the cart URL. A
 * status coroutine keeps http.userMsg current.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using System;
using static Mixpanel;

namespace Hubs3D
{
    public class Hubs3D : MonoBehaviour
    {
        /// <summary>
        /// Limits how many UploadModel coroutines run at once for parts without HasDispMap; parts
        /// with it are sent one at a time.
        /// </summary>
        private const int MAXIMUM_PARALLEL_UPLOADS = 4;
        /// <summary>
        /// Extra attempts for a failed model post, so a part is tried up to four times: errorCount
        /// 0, 1 and 2 retry, and 3 fails.
        /// </summary>
        private const int MAXIMUM_RETRY_COUNT = 3;
        private const string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
        private const string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";
        private const string HOST = "www.3dhubs.com";
        private const string MODELS = "/api/v1/model";
        private const string BASKET = "/api/v1/cart";

        private bool isActive = true;
        /// <summary>
        /// Index of the part being prepared; it is -1 until Start's loops begin and it drives the
        /// progress message.
        /// </summary>
        int current = -1;
        public Http http;
        private ArchiveEntry[] plate;
        private string[] plateNames;
        private int numStls;
        /// <summary>
        /// Holds one {"modelId": n} dictionary per uploaded part, already shaped for the cart JSON;
        /// comparing its count with numStls tells when all uploads are done.
        /// </summary>
        private List<Dictionary<string, int>> _modelIds;
        /// <summary>
        /// Running UploadModel coroutines; Start waits while it equals MAXIMUM_PARALLEL_UPLOADS.
        /// </summary>
        private int uploadCoroutineCount = 0;
        /// <summary>
        /// Set when a post fails for good; Start, Post3DHubs and the status message all check it.
        /// </summary>
        private bool fatalError;
        private ISettingsPane settings;
        private bool[] ignoredParts;
        private Action<int> completionCallback;
        public bool IsCancelled { get; set; }
        private GameObject popup;
        private bool uploadDone;
        private bool dialogConfirmed;

        public string BasketUrl { get; private set; }

        private void AddModelId(int modelId)
        {
            var id = new Dictionary<string, int>(1) { { "modelId", modelId } };
            _modelIds.Add(id);
        }

        /// <summary>
        /// Resetting dialogConfirmed lets the next button press report a confirmation again.
        /// </summary>
        public void ClosePopup()
        {
            Destroy(popup);
            dialogConfirmed = false;
        }

        /// <summary>
        /// Passes the uploaded model count to the callback, then builds the popup under this object
        /// with text chosen by the age setting. It hooks a PointerDown trigger on the popup's
        /// button to open the cart. The button must already carry an EventTrigger component,
        /// because the result of GetComponent is used directly.
        /// </summary>
        private void PresentPopup()
        {
            if (completionCallback != null)
            {
                completionCallback(_modelIds.Count);
            }
            GameObject prefab = Resources.Load<GameObject>("Prefabs/GUI/3DHubsPopup");
            popup = Instantiate(prefab);
            popup.transform.SetParent(gameObject.transform, false);
            var button = popup.GetComponentInChildren<Button>();

            Text popUpText = popup.GetComponentInChildren<Text>();

            if (settings.IsUserOverThirteen)
            {
                popUpText.text = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_FINISHED"), "3D Hubs") + "\n" + TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PLEASE_COMPLETE_ORDER");
            }
            else
            {
                popUpText.text = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_FINISHED"), "3D Hubs") + "\n" + TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_ASK_PARENT");
            }
            var clickTrigger = button.gameObject.GetComponent<EventTrigger>();
            var pointerDownEntry = new EventTrigger.Entry();
            pointerDownEntry.eventID = EventTriggerType.PointerDown;
            pointerDownEntry.callback = new EventTrigger.TriggerEvent();
            pointerDownEntry.callback.AddListener(OnPointerDown);
            clickTrigger.triggers.Add(pointerDownEntry);
        }

        /// <summary>
        /// Opens the cart URL on every press but reports the confirmation only once until
        /// ClosePopup resets the flag.
        /// </summary>
        private void OnPointerDown(BaseEventData baseEvent)
        {
            Application.OpenURL(BasketUrl);

            if (!dialogConfirmed)
            {
                RemotePrinting.UploadDialogConfirmed(RemotePrinting.Provider.HUBS3D, numStls);
                dialogConfirmed = true;
            }
        }

        /// <summary>
        /// Every half second it picks a status message. The order is: "preparing" before the first
        /// part, "creating cart" once every part has an id, "failed" after a fatal error, otherwise
        /// the part progress. Example: current 2 with numStls 5 shows part 3 of 5. The loop ends
        /// once Start sets isActive to false.
        /// </summary>
        private IEnumerator UserMsgCoroutine()
        {
            while (isActive)
            {
                if (current == -1)
                {
                    http.userMsg = TKPLocalizationManager.Instance.GetTranslationForKey("PRINT_SETTINGS_OUTPUT_PREPARING_DATA");
                }
                else if (_modelIds.Count == numStls && numStls > 0)
                {
                    http.doDots = true;
                    http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CREATECART"), "3D Hubs");
                }
                else if (fatalError)
                {
                    http.doDots = false;
                    http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_FAIL"), "3D Hubs");
                }
                else
                {
                    http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_PARTPROGRESS"), (current + 1), numStls, "3D Hubs");
                }
                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Must run before Start, which reads plate, ignoredParts and plateNames.
        /// </summary>
        public void Prepare(Http http, ArchiveEntry[] plate, bool[] ignoredParts, string[] plateNames, ISettingsPane settings, Action<int> completionCallback)
        {
            this.http = http;
            this.settings = settings;
            this._modelIds = new List<Dictionary<string, int>>();
            this.plate = plate;
            this.plateNames = plateNames;
            this.completionCallback = completionCallback;
            this.ignoredParts = ignoredParts;
        }

        public IEnumerator Start()
        {
            StartCoroutine(UserMsgCoroutine());
            yield return new WaitForSeconds(0.5f);

            var numPlates = plate.Length;

            var platesWithDispMap = new Queue<ArchiveEntry>(numPlates);
            var platesWithoutDispMap = new Queue<ArchiveEntry>(numPlates);
            // split plates into ones with and without dispMap
            numStls = 0;
            for (var idx = 0; idx < plate.Length; idx++)
            {
                // ignoredParts is indexed like plate, so when it is not null it must be at least
                // as long.
                if (ignoredParts != null && ignoredParts[idx])
                    continue;

                numStls++;
                var entry = plate[idx];
                // The count of kept parts indexes plateNames and the original plate index becomes
                // the suffix. Example: with part 0 ignored, plate index 1 becomes plateNames[0] +
                // "_1_.stl".
                entry.PartName = PlateFileName(numStls - 1, "" + idx);
                entry.done = false;
                if (entry.HasDispMap) {
                    platesWithDispMap.Enqueue(entry);
                } else {
                    platesWithoutDispMap.Enqueue(entry);
                }
            }

            //since we don't need this anymore
            plate = null;

            // make sure we don't have too many in memory
            int current = 0;
            while (platesWithDispMap.Count > 0) {
                if (fatalError || IsCancelled) {
                    yield break;
                }
                ArchiveEntry entry = platesWithDispMap.Dequeue();
                this.current = current;
                current++;
                StringBuilder sb = new StringBuilder();
                // PrepareData and UploadModel are both awaited here, so the next part of this kind
                // is not read until this part's post has finished.
                yield return StartCoroutine(PrepareData(entry, sb));
                entry = null;
                Debug.Log("Starting upload coroutine");
                yield return null;
                yield return StartCoroutine(UploadModel(sb));
            }
            while (platesWithoutDispMap.Count > 0) {
                // The upload below is started without waiting, so this loop is what keeps at most
                // MAXIMUM_PARALLEL_UPLOADS posts in flight.
                while (uploadCoroutineCount == MAXIMUM_PARALLEL_UPLOADS) {
                    yield return new WaitForSeconds(1);
                }
                if (fatalError || IsCancelled) {
                    yield break;
                }
                ArchiveEntry entry = platesWithoutDispMap.Dequeue();
                this.current = current;
                current++;
                StringBuilder sb = new StringBuilder();
                yield return StartCoroutine(PrepareData(entry, sb));
                Debug.Log("Starting upload coroutine");
                yield return null;
                StartCoroutine(UploadModel(sb));
            }

            // Parallel uploads finish after the loop above, so Start waits here for every id; a
            // failure or a cancel ends Start without creating a cart.
            while (_modelIds.Count < numStls) {
                if (fatalError || IsCancelled) {
                    yield break;
                }
                Debug.Log(_modelIds.Count + " < " + numStls);
                yield return new WaitForSeconds(0.5f);
            }

            yield return StartCoroutine(PostBasket());
            isActive = false;
            http.doDots = false;
            // BasketUrl stays empty when the cart post failed or was skipped, and that counts as a
            // fatal error.
            if (string.IsNullOrEmpty(BasketUrl)) {
                http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_CREATECARTFAIL"), "3D Hubs");
                fatalError = true;
            } else {
                http.doDots = false;
                http.userMsg = string.Format(TKPLocalizationManager.Instance.GetTranslationForKey("REALIZER_UPLOAD_DONE"), "3D Hubs");
                PresentPopup();
                uploadDone = true;
            }
            if (!fatalError)
            {
                RemotePrinting.LogRemotePrintUploadComplete(RemotePrinting.Provider.HUBS3D, numStls, numStls - _modelIds.Count);
            }
        }

        /// <summary>
        /// After a successful upload, destroys this GameObject once the popup has been destroyed or
        /// deactivated.
        /// </summary>
        public void Update()
        {
            if (uploadDone && (popup == null || !popup.activeInHierarchy))
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        /// <summary>
        /// Writes the start of the JSON object up to the opening quote of the file string, then
        /// lets the entry append its data and waits for entry.done. UploadModel closes the string
        /// and the object.
        /// </summary>
        IEnumerator PrepareData(ArchiveEntry entry, StringBuilder sb) {
            var fileName = entry.entryName;
            sb.Append('{');
            sb.Append("\"fileName\":");
            sb.Append('"');
            sb.Append(fileName);
            sb.Append('"');
            sb.Append(",\"file\":");
            sb.Append('"');
            StartCoroutine(entry.GetDataCoroutine(sb));
            while (!entry.done) {
                yield return null;
            }
        }

        /// <summary>
        /// The coroutine stays counted in uploadCoroutineCount for the whole post, so Start's
        /// throttle sees it until the post has finished.
        /// </summary>
        IEnumerator UploadModel(StringBuilder sb) {
            sb.Append('"');
            sb.Append('}');
            uploadCoroutineCount++;
            // A new header is computed for each request because it embeds a fresh timestamp and
            // nonce.
            string authHeader = GetAuthHeader("https://" + HOST + MODELS);
            Debug.Log("Starting post");
            yield return null;
            Coroutine upload = StartCoroutine(Post3DHubs("https://" + HOST + MODELS, authHeader, sb.ToString()));
            yield return upload;
            GCHack.BigFree();
            uploadCoroutineCount--;
        }

        IEnumerator PostBasket()
        {
            // Serialises as {"items":[{"modelId":n},...]}.
            var basket = new Dictionary<string, object>()
            {
                { "items", _modelIds }
            };
            var auth = GetAuthHeader("https://" + HOST + BASKET);
            yield return StartCoroutine(Post3DHubs("https://" + HOST + BASKET, auth, Json.Serialize(basket)));
        }

        /// <summary>
        /// Posts the JSON as ASCII bytes with the given Authorization header and waits for the WWW
        /// request. On success, a model reply adds its modelId, parsed from a string value, and a
        /// cart reply sets BasketUrl. On error, a model post is retried after one second with a new
        /// header until the retry limit is reached. Any other failure sets fatalError.
        /// </summary>
        IEnumerator Post3DHubs(string url, string auth, string data, int errorCount = 0)
        {
            if (fatalError || IsCancelled)
            {
                yield break;
            }
            // ASCII encoding turns every non-ASCII character in the body into '?'.
            byte[] d = System.Text.Encoding.ASCII.GetBytes(data);
            data = null;
            GCHack.BigFree();
            yield return new WaitForSeconds(0.1f);
            var headers = new Dictionary<string, string>(3)
            {
                {"Authorization", auth},
                {"Content-Type", "application/json"},
                {"Accept", "application/json"}
            };
            var www = new WWW(url, d, headers);
            yield return www;
            // A cancel or a failure elsewhere during the request discards this reply.
            if (IsCancelled || fatalError) {
                yield break;
            }
            if (string.IsNullOrEmpty(www.error))
            {
                // The URL path decides how the reply is read; MODELS and BASKET are distinct
                // paths.
                if (url.Contains(MODELS))
                {
                    var reply = Json.Deserialize(www.text) as Dictionary<string, object>;
                    AddModelId(int.Parse(reply["modelId"] as string));
                }
                if (url.Contains(BASKET))
                {
                    var reply = Json.Deserialize(www.text) as Dictionary<string, object>;
                    BasketUrl = reply["url"] as string;
                    Debug.Log(BasketUrl);
                }
            }
            else
            {
                Debug.LogError(www.error);
                if (url.Contains(MODELS))
                {
                    if (errorCount + 1 <= MAXIMUM_RETRY_COUNT && !IsCancelled && !fatalError)
                    {
                        Debug.LogError("Retrying part ...");
                        yield return new WaitForSeconds(1);
                        auth = GetAuthHeader(url);
                        // Rebuilds the body from the ASCII bytes, and this call waits for the
                        // retry, so UploadModel sees a single finished post.
                        yield return StartCoroutine(Post3DHubs(url, auth, System.Text.Encoding.ASCII.GetString(d), errorCount + 1));
                        yield break;
                    }
                    else
                        fatalError = true;
                }
                else
                    fatalError = true;
            }
            www.Dispose();
        }

        /// <summary>
        /// Returns "&lt;unknown&gt;" when i is past the end of plateNames.
        /// </summary>
        protected string PlateFileName(int i, string j)
        {
            if (i > plateNames.Length - 1)
            {
                return "<unknown>";
            }
            else
            {
                return plateNames[i] + "_" + j + "_.stl";
            }        
        }

        /// <summary>
        /// Builds an OAuth 1.0 HMAC-SHA1 header for a POST to url using only the consumer
        /// credentials, with an empty token and token secret. The signature is URL-escaped before
        /// it goes into its quoted field.
        /// </summary>
        private static string GetAuthHeader(string url)
        {
            var client = new OAuth.OAuthBase();
            string timestamp = client.GenerateTimeStamp();
            string nonce = client.GenerateNonce();
            string normalUrl;
            string normalizedRequestParameters;
            Uri uri = new Uri(url);
            var signature = client.GenerateSignature(uri, CONSUMER_KEY, CONSUMER_SECRET, String.Empty, String.Empty, "POST", timestamp, nonce, out normalUrl, out normalizedRequestParameters);
            signature = WWW.EscapeURL(signature);
            return string.Format("OAuth oauth_consumer_key=\"{3}\",oauth_signature_method=\"HMAC-SHA1\",oauth_timestamp=\"{0}\",oauth_nonce=\"{1}\",oauth_version=\"1.0\",oauth_signature=\"{2}\"", timestamp, nonce, signature, CONSUMER_KEY);
        }
    }
}
