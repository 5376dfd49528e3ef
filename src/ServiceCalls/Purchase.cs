/*
 * Records a store purchase with a signed form post. The request carries the item, the receipt
 * hash, an amount and a JSON record. On success, it returns PurchaseDetails built from the
 * response. The checksum joins the six fields in form order, each followed by a pipe, and then the
 * timestamp. After the JobManager coroutine, failures take the retry or fail path. A response
 * without "payload" fails with client error -8. Otherwise the product ids are kept as a JSON
 * string and the character data is read from the payload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ServiceCalls
{
    public class Purchase : Services.ServiceHandle
    {
        public string valladorId = string.Empty;
        public string deviceId = string.Empty;
        public string storeItemId = string.Empty;
        public string receiptHash = string.Empty;
        public string bagSlotsMultiple = string.Empty;
        public string json = string.Empty;

        public override IEnumerator Execute()
        {
            string cmd = GLOBAL.SRVCMD_SHOP_PURCHASE;

            var form = new WWWForm();

            form.AddField("vallador_id", valladorId);
            form.AddField("device_id", deviceId);
            form.AddField("store_item_id", storeItemId);
            form.AddField("receipt_hash", receiptHash);
            // bagSlotsMultiple is sent under the name "amount". It is already a string, so it
            // appears in the checksum as it was given.
            form.AddField("amount", bagSlotsMultiple);
            form.AddField("record", json);

            long ts = TimeUtil.GetUnixEpochTime();
            // The six parts join in form order, for example "v|d|s|h|2|{}|" followed by ts, giving
            // "v|d|s|h|2|{}|1000". Changing the order here without changing it on the server would
            // change the checksum.
            string dataForChecksum = valladorId
                                     + "|" + deviceId
                                     + "|" + storeItemId
                                     + "|" + receiptHash
                                     + "|" + bagSlotsMultiple
                                     + "|" + json + "|";

            string checksum = Services.GenerateChecksum(dataForChecksum + ts, Services.Key);

            form.AddField("ts", ts.ToString());
            form.AddField("checksum", checksum);

            result = Services.ConnectionResults.Busy;

            yield return SingletonComponent<JobManager>.Instance.StartCoroutine(WaitForQuery(cmd, form));

            JSONObject jsonObj;
            if (AnalyzeResultsAndBreak(out jsonObj))
            {
                if (IsNoInternet())
                {
                    if (ShouldRetry())
                    {
                        Dbg.LogWarn("There was a connection-related problem. Auto-retrying...",
                                    Dbg.NBLogType.COMMON_WARNING);
                        // The retry re-signs the purchase with a new timestamp. The current run
                        // ends.
                        SingletonComponent<Services>.Instance.StartCoroutine(Execute());
                    }
                    else
                    {
                        PerformFailNoInternet();
                    }
                }
                else
                {
                    PerformFail(result.ToString());
                }
                yield break;
            }

            JSONObject payload = jsonObj.GetField("payload");
            if (null == payload)
            {
                PerformFailClientError(-8, "Invalid response");
                yield break;
            }

            var purchaseDetails = new Models.PurchaseDetails();
            JSONObject product_id_list = payload.GetField("product_id");
            // The "product_id" array is turned back into JSON text and stored as
            // jsonPurchaseString.
            purchaseDetails.jsonPurchaseString = ServiceCallUtils.ArrayToJSONString(product_id_list);

            // The character data may sit under "character" or directly in the payload. Both shapes
            // are read by the same call below.
            if (payload.HasField("character"))
            {
                payload = payload["character"];
            }

            ServiceCallUtils.SetCharacterFromPayload(payload, ref purchaseDetails.characterAccountDetails);

            returnValue = purchaseDetails;

            PerformSuccess();
        } // Execute()
    } // Purchase
} // namespace ServiceCalls
