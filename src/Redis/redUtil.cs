using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using NLog.LayoutRenderers;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace Step.Database.Redis
{
    /// <summary>
    /// Wrapper around StackExchange.Redis for string values, counters and hashes. Most methods
    /// catch their own exceptions and return a default value (empty string, 0, false or null)
    /// instead of throwing.
    /// </summary>
    public class redUtil
    {
        /// <summary>
        /// The constructor assigns the static logger, so the shared instance has to exist before
        /// any method logs through lg.
        /// </summary>
        public static redUtil man = new redUtil();
        public static NLog.Logger lg;

        #region Fields

        /// <summary>
        /// Valore di base per l'Hash utilizzato per le opzioni
        /// </summary>
        private const string baseHash = "SOUR";

        #endregion

        /// <summary>
        /// Both connections are created lazily on first access and shared by the whole process;
        /// abortConnect=false makes Connect return even when Redis is down, so callers have to
        /// check IsConnected.
        /// </summary>
        private static Lazy<ConnectionMultiplexer> lazyConnection = new Lazy<ConnectionMultiplexer>(() =>
        {
            return ConnectionMultiplexer.Connect("127.0.0.1,abortConnect=false,ssl=false");
        });

        /// <summary>
        /// A second multiplexer with allowAdmin=true is needed for the server-level commands used
        /// in redServInfo; ordinary reads and writes go through the non-admin connection.
        /// </summary>
        private static Lazy<ConnectionMultiplexer> lazyConnectionAdmin = new Lazy<ConnectionMultiplexer>(() =>
        {
            return ConnectionMultiplexer.Connect("127.0.0.1,abortConnect=false,ssl=false,allowAdmin=true");
        });

        public redUtil()
        {
            lg = NLog.LogManager.GetCurrentClassLogger();
        }

        public string redHash(string keyName)
        {
            string strRet = keyName;
            try
            {
                // Builds keys of the form "SOUR:keyName"; for example redHash("opt1") returns
                // "SOUR:opt1".
                strRet = string.Format("{0}:{1}", baseHash, keyName);
            }
            catch
            {
                /*nop*/
            }
            return strRet;
        }
        /// <summary>
        /// Connessione alla REDIS
        /// </summary>
        public static ConnectionMultiplexer connRedis
        {
            get
            {
                return lazyConnection.Value;
            }
        }

        /// <summary>
        /// Connessione alla REDIS
        /// </summary>
        public static ConnectionMultiplexer connRedisAdmin
        {
            get
            {
                return lazyConnectionAdmin.Value;
            }
        }

        /// <summary>
        /// Recupero array degli info dalla REDIS 
        /// </summary>
        /// <returns></returns>
        public IServer[] redServInfo()
        {
            // When Redis is not connected or enumeration fails, the result is a one-element array
            // holding null, not an empty array, so callers must check the entries for null.
            IServer[] servList = new IServer[1];
            if (connRedisAdmin.IsConnected)
            {
                try
                {
                    // The endpoint list is read twice; the array size and the loop assume both
                    // calls return the same endpoints.
                    servList = new IServer[connRedisAdmin.GetEndPoints(false).Length];
                    int counter = 0;
                    foreach (var endpoint in connRedisAdmin.GetEndPoints(false))
                    {
                        IServer server = connRedisAdmin.GetServer(endpoint);
                        servList[counter] = server;
                        counter += 1;
                    }
                }
                catch (Exception ex)
                {
                    lg.Error("Eccezione in redServInfo: " + ex.ToString());
                }
            }
            else
            {
                lg.Error("Server REDIS Admin non disponibile");
            }
            return servList;
        }

        /// <summary>
        /// Ottiene il valore di una chiave semplice
        /// </summary>
        /// <param name="chiave">Chiave da leggere</param>
        /// <returns>Valore letto</returns>
        public string getRSV(string chiave)
        {
            string strRet = "";
            if (connRedis.IsConnected)
            {
                try
                {
                    IDatabase db = connRedis.GetDatabase();
                    // A missing key casts to a null string, so callers can get either null (key
                    // absent) or "" (not connected or error).
                    strRet = (string)db.StringGet(chiave);
                }
                catch (Exception e)
                {
                    lg.Info($"Errore in getRSV:{Environment.NewLine}{e}");
                }
            }
            else
            {
                lg.Error("Server REDIS non disponibile per getRSV");
            }
            return strRet;
        }

        /// <summary>
        /// Imposta la chiave con valore proposto
        /// </summary>
        /// <param name="chiave">Chiave da leggere</param>
        /// <param name="valore">Valore letto</param>
        /// <returns>True se OK</returns>
        public bool setRSV(string chiave, string valore)
        {
            bool retval = false;
            if (connRedis.IsConnected)
            {
                try
                {
                    IDatabase db = connRedis.GetDatabase();
                    db.StringSet(chiave, valore);
                    retval = true;
                }
                catch (Exception e)
                {
                    lg.Info($"Errore in setRSV:{Environment.NewLine}{e}");
                }
            }
            else
            {
                lg.Error("Server REDIS non disponibile (setRSV)");

            }
            return retval;
        }

        /// <summary>
        /// Imposta la chiave con valore proposto
        /// </summary>
        /// <param name="chiave">Chiave da leggere</param>
        /// <param name="valore">Valore letto</param>
        /// <returns>True se OK</returns>
        public bool setRSV(string chiave, string valore, int TTL_sec)
        {
            bool retval = false;
            if (connRedis.IsConnected)
            {
                try
                {
                    IDatabase db = connRedis.GetDatabase();
                    // TTL_sec is turned into whole seconds; for example 90 gives a 00:01:30
                    // expiry. A negative value gives a negative TimeSpan, which the library passes
                    // to Redis.
                    TimeSpan ts = new TimeSpan(0, 0, TTL_sec);
                    db.StringSet(chiave, valore, ts);
                    retval = true;
                }
                catch (Exception e)
                {
                    lg.Info($"Errore in setRSV:{Environment.NewLine}{e}");
                }
            }
            else
            {
                lg.Error("Server REDIS non disponibile (setRSV:TTL)");

            }
            return retval;
        }

        /// <summary>
        /// Imposta la chiave con valore Json come oggetto serializzato
        /// </summary>
        /// <param name="chiave">Chiave da leggere</param>
        /// <param name="valore">Valore da serializzare</param>
        /// <returns>True se OK</returns>
        public bool setJson(string chiave, object valore)
        {

            try
            {
                // Property names are camel-cased in the stored JSON, so readers of these keys must
                // expect names like "machineId" rather than "MachineId".
                string serJson = JsonConvert.SerializeObject(valore, new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                });
                return setRSV(chiave, serJson);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Incrementa il values della chiave di +1
        /// </summary>
        /// <param name="chiave">Chiave da incrementare</param>
        /// <returns>Valore incrementato</returns>
        public long setRCntI(string chiave)
        {
            long retVal = 0;
            try
            {
                IDatabase db = connRedis.GetDatabase();
                // Redis treats a missing key as 0, so the first increment returns 1. On an
                // exception 0 is returned, which cannot be told apart from a real counter value of
                // 0.
                retVal = db.StringIncrement(chiave);
            }
            catch (Exception e)
            {
                lg.Info($"Errore in setRCI:{Environment.NewLine}{e}");
            }
            return retVal;
        }

        /// <summary>
        /// Decremento di un unità valore di chiave
        /// </summary>
        /// <param name="chiave">Chiave da decrementare</param>
        /// <returns>Valore decrementato</returns>
        public long setRCntD(string chiave)
        {
            long retVal = 0;
            try
            {
                IDatabase db = connRedis.GetDatabase();
                // A missing key is decremented from 0 to -1; 0 is also what comes back when an
                // exception occurs.
                retVal = db.StringDecrement(chiave);
            }
            catch (Exception e)
            {
                lg.Info($"Errore in setRCD:{Environment.NewLine}{e}");
            }
            return retVal;
        }

        /// <summary>
        /// numero di rec nella REDIS
        /// </summary>
        public long numRecRedis
        {
            get
            {
                long numKeys = 0;
                try
                {
                    foreach (var endpoint in connRedis.GetEndPoints())
                    {
                        IServer server = connRedis.GetServer(endpoint);
                        // Sums the key counts of every endpoint for the connection's database; any
                        // failure, including a refused admin-only command, returns whatever was
                        // counted so far.
                        numKeys += server.DatabaseSize();
                    }
                }
                catch { /*nop*/ }
                return numKeys;
            }
        }

        /// <summary>
        /// Recupera il count in formato int di una tecnologia
        /// </summary>
        /// <param name="chiave">Tecnologia ARM o Mobile</param>
        /// <returns>Counter come intero</returns>
        public int getRCnt(string chiave)
        {
            int retInt = 0;
            string retCnt = "";
            try
            {
                IDatabase db = connRedis.GetDatabase();
                retCnt = (string)db.StringGet(chiave);
                // Convert.ToInt32 turns a null string (missing key) into 0; text that is not a
                // number throws, and the catch also leaves 0.
                retInt = Convert.ToInt32(retCnt);
            }
            catch (Exception e)
            {
                lg.Info($"Errore in getRSV:{Environment.NewLine}{e}");
            }
            return retInt;
        }

        /// <summary>
        /// Reset del counter relativo alla tecnologia
        /// </summary>
        /// <param name="chiave">Tecnologia: Mobile o ARM</param>
        /// <returns>True se OK</returns>
        public bool resetRCnt(string chiave)
        {
            bool retVal = false;
            try
            {
                IDatabase db = connRedis.GetDatabase();
                // Returns true only when Redis actually removed a key, so resetting a counter that
                // does not exist returns false.
                retVal = db.KeyDelete(chiave);
            }
            catch (Exception e)
            {
                lg.Info($"Errore in resetRCnt:{Environment.NewLine}{e}");
            }
            return retVal;
        }

        /// <summary>
        /// Ottiene un array di chiavi
        /// </summary>
        /// <param name="chiavi"></param>
        /// <returns></returns>
        public RedisValue[] getRKeys(RedisKey[] chiavi)
        {
            RedisValue[] resKeys = null;
            try
            {
                IDatabase db = connRedis.GetDatabase();
                // A single multi-get; the returned values line up by index with the keys passed
                // in, with null values for missing keys. The whole result is null if the call
                // throws.
                resKeys = db.StringGet(chiavi);
            }
            catch (Exception e)
            {
                lg.Info($"Errore in getRKeys:{Environment.NewLine}{e}");
            }
            return resKeys;
        }

        /// <summary>
        /// Imposta un array di chiavi
        /// </summary>
        /// <param name="valori"></param>
        /// <returns></returns>
        public bool setRKeys(KeyValuePair<RedisKey, RedisValue>[] valori)
        {
            bool retVal = false;
            try
            {
                IDatabase db = connRedis.GetDatabase();
                db.StringSet(valori);
                retVal = true;
            }
            catch (Exception e)
            {
                lg.Info($"Errore in setRKeys:{Environment.NewLine}{e}");
            }
            return retVal;
        }

        /// <summary>
        /// Determina la presenza della chiave
        /// </summary>
        /// <param name="key">tag da cercare</param>
        /// <returns>True se trovato</returns>
        public bool redHashPresent(RedisKey key)
        {
            bool retVal = false;
            IDatabase db = connRedis.GetDatabase();
            try
            {
                // Presence is tested by fetching every field of the hash, so the cost grows with
                // its size; a key holding a non-hash value throws and is reported as not present.
                retVal = (db.HashGetAll(key).Length > 0);
            }
            catch
            {
                //nop
            }
            return retVal;
        }

        /// <summary>
        /// Determina la presenza della chiave
        /// </summary>
        /// <param name="key">tag da cercare</param>
        /// <returns>True se trovato</returns>
        public bool redHashPresentSz(string key)
        {
            bool retVal = false;
            try
            {
                RedisKey mykey = key;
                retVal = redHashPresent(mykey);
            }
            catch
            {
                //nop
            }
            return retVal;
        }

        /// <summary>
        /// Determina l'array della coppie Tag-Valore ottenibili partendo dalla chiave
        /// </summary>
        /// <param name="hashKey">chiave per recupero dati</param>
        /// <returns>Array di Coppie tag-valore</returns>
        public KeyValuePair<string, string>[] redGetHash(string hashKey)
        {
            // On failure the caller gets a one-element array holding a default pair, not an empty
            // array.
            KeyValuePair<string, string>[] ret = new KeyValuePair<string, string>[1];
            IDatabase db = connRedis.GetDatabase();
            try
            {
                RedisKey key = hashKey;
                var hashPairs = db.HashGetAll(key);
                ret = new KeyValuePair<string, string>[hashPairs.Length];
                int counter = 0;
                foreach (var item in hashPairs)
                {
                    ret[counter] = new KeyValuePair<string, string>(item.Name, item.Value);
                    counter += 1;
                }
            }
            catch
            {
                //nop
            }
            //fine
            return ret;
        }

        /// <summary>
        /// Determina il Dictionary[Tag,Value] per la chiave
        /// </summary>
        /// <param name="hashKey">chiave di ricerca</param>
        /// <returns>Dictionary con tags e valori</returns>
        public Dictionary<string, string> redGetHashDict(string hashKey)
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            IDatabase db = connRedis.GetDatabase();
            try
            {
                RedisKey key = hashKey;
                var hashPairs = db.HashGetAll(key);
                foreach (var item in hashPairs)
                {
                    // Dictionary.Add would throw on a repeated field name, but Redis hash fields
                    // are unique, so every field is added.
                    ret.Add(item.Name, item.Value);
                }
            }
            catch
            {
                //nop
            }
            //fine
            return ret;
        }

        /// <summary>
        /// Determina il valore per la chiave + tag
        /// </summary>
        /// <param name="hashKey">Chiave da cercare</param>
        /// <param name="hashField">Tag da cercare</param>
        /// <returns>Stringa</returns>
        public string redGetHashField(string hashKey, string hashField)
        {
            string ret = "";
            IDatabase db = connRedis.GetDatabase();
            try
            {
                RedisKey key = hashKey;
                RedisValue redField = hashField;
                // A missing key or field gives a null RedisValue, whose ToString here returns an
                // empty string rather than null.
                ret = db.HashGet(key, redField).ToString();
            }
            catch
            {
                //nop
            }
            //fine
            return ret;
        }

        /// <summary>
        /// Salvataggio di un Hash in base all'array di coppie tag-valore
        /// </summary>
        /// <param name="hashKey"></param>
        /// <param name="hashFields"></param>
        /// <returns></returns>
        public bool redSaveHash(string hashKey, KeyValuePair<string, string>[] hashFields)
        {
            bool retval = false;
            if (connRedis.IsConnected)
            {
                IDatabase db = connRedis.GetDatabase();
                try
                {
                    RedisKey key = hashKey;
                    // HashSet merges the fields into the hash; fields already stored but not
                    // listed in the array stay as they are.
                    HashEntry[] hfields = new HashEntry[hashFields.Length];
                    int counter = 0;
                    foreach (var item in hashFields)
                    {
                        HashEntry hv = new HashEntry(item.Key, item.Value);
                        hfields[counter] = hv;
                        counter += 1;
                    }
                    db.HashSet(key, hfields);
                    retval = true;
                }
                catch { }
            }
            else
            {
                lg.Error("Server REDIS non disponibile (redSaveHash)");
                return false;
            }
            return retval;
        }

        /// <summary>
        /// Salvataggio di un Hash in base all'array di coppie tag-valore con testing connessione
        /// </summary>
        /// <param name="hashKey"></param>
        /// <param name="hashListKVP"></param>
        /// <returns></returns>
        public bool redSaveHashList(string hashKey, List<KeyValuePair<string, string>> hashListKVP)
        {
            bool retval = false;
            if (connRedis.IsConnected)
            {
                IDatabase db = connRedis.GetDatabase();
                try
                {
                    RedisKey key = hashKey;
                    HashEntry[] hfields = new HashEntry[hashListKVP.Count];
                    int counter = 0;
                    foreach (var item in hashListKVP)
                    {
                        HashEntry hv = new HashEntry(item.Key, item.Value);
                        hfields[counter] = hv;
                        counter += 1;
                    }
                    db.HashSet(key, hfields);
                    retval = true;
                }
                catch { }
            }
            else
            {
                lg.Error("Server REDIS non disponibile (redSaveHashList)");
                return false;
            }
            return retval;
        }

        /// <summary>
        /// Salvataggio di un Hash in base al Dictionary[tag,valore]
        /// </summary>
        /// <param name="hashKey">chiave</param>
        /// <param name="hashFields">Dictionary[tag,valore]</param>
        /// <returns></returns>
        public bool redSaveHashDict(string hashKey, Dictionary<string, string> hashFields)
        {
            bool retval = false;
            IDatabase db = connRedis.GetDatabase();
            try
            {
                RedisKey key = hashKey;
                HashEntry[] hfields = new HashEntry[hashFields.Count];
                int counter = 0;

                foreach (var item in hashFields)
                {
                    HashEntry hv = new HashEntry(item.Key, item.Value);
                    hfields[counter] = hv;
                    counter += 1;
                }
                db.HashSet(key, hfields);
                retval = true;
            }
            catch { }
            return retval;
        }

        /// <summary>
        /// Salvataggio con TTL Hash in base all'array di coppie tag-valore
        /// </summary>
        /// <param name="hashKey"></param>
        /// <param name="hashFields"></param>
        /// <param name="expireSeconds"></param>
        /// <returns></returns>
        public bool redSaveHash(string hashKey, KeyValuePair<string, string>[] hashFields, double expireSeconds = -1)
        {
            bool retval = false;
            IDatabase db = connRedis.GetDatabase();
            try
            {
                RedisKey key = hashKey;
                // The overload without a TTL is called first and does its own connection check;
                // the expiry is set only for a positive expireSeconds, so the default of -1 leaves
                // any existing TTL unchanged.
                retval = redSaveHash(hashKey, hashFields); //salvataggio garantito o c'è già dentro per altra chiave
                if (expireSeconds > 0)
                {
                    // The expiry is an absolute local time, which the library converts when
                    // sending it to Redis; for example 60 means one minute from now.
                    db.KeyExpire(key, DateTime.Now.AddSeconds(expireSeconds));
                }
            }
            catch { }
            return retval;
        }

        /// <summary>
        /// Salvataggio con TTL su Hash in base al Dictionary[tag,valore]
        /// </summary>
        /// <param name="hashKey">chiave</param>
        /// <param name="hashFields">Dictionary[tag,valore]</param>
        /// <param name="expireSeconds">TTL</param>
        /// <returns></returns>
        public bool redSaveHashDict(string hashKey, Dictionary<string, string> hashFields, double expireSeconds = -1)
        {
            bool retval = false;
            IDatabase db = connRedis.GetDatabase();
            try
            {
                RedisKey key = hashKey;
                // The expiry is applied even when the save returned false, because only a thrown
                // exception skips KeyExpire.
                retval = redSaveHashDict(hashKey, hashFields); //salvataggio garantito o c'è già dentro per altra chiave
                if (expireSeconds > 0)
                {
                    db.KeyExpire(key, DateTime.Now.AddSeconds(expireSeconds));
                }
            }
            catch { }
            return retval;
        }

        /// <summary>
        /// Cancella la chiave da REDIS
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool redDelKey(string key)
        {
            bool retval = false;
            IDatabase db = connRedis.GetDatabase();
            try
            {
                RedisKey keys = key;
                // Returns true even when the key did not exist; false means only that the call
                // threw.
                db.KeyDelete(keys);
                retval = true;
            }
            catch { }
            return retval;
        }

        /// <summary>
        /// Flash di REDIS per la chiave indicata
        /// </summary>
        /// <param name="keyPattern">pattern delle chiavi da cancellare</param>
        /// <returns></returns>
        public bool redFlushKey(string keyPattern)
        {
            bool retval = false;
            IDatabase db = connRedis.GetDatabase();
            // An empty pattern is replaced with "**", which matches every key, so passing ""
            // deletes the whole keyspace of the database.
            keyPattern = (keyPattern == "" ? "**" : keyPattern);
            try
            {
                foreach (var endpoint in connRedis.GetEndPoints())
                {
                    IServer server = connRedis.GetServer(endpoint);
                    // server.Keys scans every endpoint, and each matching key is deleted with its
                    // own round trip; on a large keyspace this is slow and not atomic.
                    RedisKey[] redKeys = server.Keys(pattern: keyPattern).ToArray();
                    foreach (var key in redKeys)
                    {
                        db.KeyDelete(key);
                    }
                }
                retval = true;
            }
            catch (Exception ex)
            {
                lg.Error($"Eccezione: {ex}");
            }
            return retval;
        }

        /// <summary>
        /// Conta il numero di chiavi tramite pattern
        /// </summary>
        /// <param name="keyPattern"></param>
        /// <returns></returns>
        public int redCountKey(string keyPattern)
        {
            int retval = 0;
            IDatabase db = connRedis.GetDatabase();
            // The same pattern rule as the flush applies here: "" counts every key.
            keyPattern = (keyPattern == "" ? "**" : keyPattern);
            try
            {
                foreach (var endpoint in connRedis.GetEndPoints())
                {
                    IServer server = connRedis.GetServer(endpoint);
                    RedisKey[] redKeys = server.Keys(pattern: keyPattern).ToArray();
                    foreach (var key in redKeys)
                    {
                        retval += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                lg.Error($"Eccezione: {ex}");
            }
            return retval;
        }

        /// <summary>
        /// Enumerazione per sort delle coppie chiave-contatore
        /// </summary>
        public enum kvpOrderBy
        {
            KeyAsc, KeyDesc, ValAsc, ValDesc
        }

        /// <summary>
        /// Legge i contatori delle chiavi che corrispondono al pattern e li ordina.
        /// I ValDesc e ValAsc sono effettuati sui valori interi
        /// </summary>
        /// <param name="keyPattern"></param>
        /// <param name="orderBy"></param>
        /// <returns></returns>
        public List<KeyValuePair<string, int>> redGetCounterByKey(string keyPattern, kvpOrderBy orderBy)
        {
            // The array is sized from a separate count made before the keys are listed; if keys
            // are added in between, the write past the end throws, the catch logs it, and the keys
            // listed so far are kept.
            int n_cnt = redCountKey(keyPattern);
            RedisKey[] keysList = new RedisKey[n_cnt];
            List<KeyValuePair<string, int>> recList = new List<KeyValuePair<string, int>>();
            keyPattern = (keyPattern == "" ? "**" : keyPattern);
            try
            {
                int counter = 0;
                foreach (var endpoint in connRedis.GetEndPoints())
                {
                    IServer server = connRedis.GetServer(endpoint);
                    RedisKey[] redKeys = server.Keys(pattern: keyPattern).ToArray();
                    foreach (var key in redKeys)
                    {
                        keysList[counter] = key;
                        counter += 1;
                    }
                }
            }
            catch (Exception ex)
            {
                lg.Error($"Eccezione: {ex}");
            }

            // Slots left empty by keys deleted after the count are dropped. When the multi-get
            // fails, valList is null; the loop below then stops at the first exception and keeps
            // only the entries built before it.
            keysList = keysList.Where(k => k != default(RedisKey)).ToArray();
            RedisValue[] valList = getRKeys(keysList);

            //popolamento lista
            int valCnt = 0;
            try
            {
                for (int counter = 0; counter < keysList.Length; counter++)
                {
                    // A value that is not an integer, or is missing, becomes 0, since TryParse
                    // sets its out parameter to 0 on failure.
                    Int32.TryParse(valList[counter], out valCnt);
                    recList.Add(new KeyValuePair<string, int>(keysList[counter], valCnt));
                }
            }
            catch
            {
                // nop
            }

            // Key ordering uses the culture-sensitive String.CompareTo, and value ordering
            // compares the parsed integers, so "10" sorts after "9" by value.
            switch (orderBy)
            {
                case kvpOrderBy.KeyAsc:
                    recList.Sort(CompareKey);
                    break;
                case kvpOrderBy.KeyDesc:
                    recList.Sort(CompareKeyDesc);
                    break;
                case kvpOrderBy.ValAsc:
                    recList.Sort(CompareVal);
                    break;
                case kvpOrderBy.ValDesc:
                    recList.Sort(CompareValDesc);
                    break;
            }

            return recList;
        }
        #region Compares
        private int CompareKey(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            // Compare Key
            return x.Key.CompareTo(y.Key);
        }

        public int CompareVal(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            // Compare Value
            return x.Value.CompareTo(y.Value);
        }

        private int CompareKeyDesc(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            // Compare Key
            return y.Key.CompareTo(x.Key);
        }

        public int CompareValDesc(KeyValuePair<string, int> x, KeyValuePair<string, int> y)
        {
            // Compare Value
            return y.Value.CompareTo(x.Value);
        }


        #endregion
    }
}
