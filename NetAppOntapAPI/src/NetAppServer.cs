/*
 * Queries one storage system through an NaServer connection from the NetApp.Manage library. The
 * constructor takes host, credentials, port, transport and timeout from the shared Config. Every
 * query builds an NaElement request, sends it through Invoke and reduces the reply to a dictionary
 * from name to text. Record lookups filter an iterator API by uuid through a query element and
 * keep the first match. Counter lookups ask perf-object-get-instances for named counters of one
 * instance. A missing record or instance raises NaApiFailedException with code 0, and errors from
 * the library pass up unchanged.
 */
using Lordalix.Config;
using Lordalix.Logging;
using NetApp.Manage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetAppOntapAPI
{
    /// <summary>
    /// One ONTAPI connection, set up from the sensor's config (Host, User, Password, Port, HTTPS,
    /// Timeout). Each call returns the values of one object by their ONTAPI names.
    /// </summary>
    public class NetAppServer
    {
        private readonly NaServer server;
        private readonly Logger log;
        private readonly string user;

        public NetAppServer(Config config, ref Logger log)
        {
            this.log = log;
            // User and Password read as null when the item is missing or is not a string, because
            // of the as casts.
            user = config["User"] as string;
            // Port and Timeout are unboxed with (int), so those items must hold ints or the cast
            // throws; HTTPS goes through Convert.ToBoolean, which accepts a bool or text such as
            // "true" and turns null into false, which selects HTTP.
            server = new NaServer(config["Host"] as string, 1, 21)
            {
                Port = (int)config["Port"],
                TransportType = Convert.ToBoolean(config["HTTPS"]) ? NaServer.TRANSPORT_TYPE.HTTPS : NaServer.TRANSPORT_TYPE.HTTP,
                TimeOut = (int)config["Timeout"]
            };
            server.SetAdminUser(user, config["Password"] as string);
        }

        public string Info()
        {
            return string.Format("{0} as {1} (timeout {2} s)", server.Url, user, server.TimeOut);
        }

        /// <summary>"major-version", "minor-version"</summary>
        public Dictionary<string, string> getAPIVersion()
        {
            return Flatten(Invoke(new NaElement("system-get-ontapi-version")));
        }

        /// <summary>"version", "generation", "major", "minor"</summary>
        public Dictionary<string, string> getVersion()
        {
            return Flatten(Invoke(new NaElement("system-get-version")));
        }

        /// <summary>The space, efficiency, inode and state values of the volume with this instance uuid.</summary>
        public Dictionary<string, string> getVolumeCounter(string uuid)
        {
            return Flatten(GetRecord("volume-get-iter", Query("volume-attributes", "volume-id-attributes", "instance-uuid", uuid), "volume", uuid));
        }

        /// <summary>
        /// Summary of the snapshots of the volume with this provenance uuid: "oldest" and "latest"
        /// (age in seconds), "total_bytes", "count_snapshots" and "busy" (percent of them busy).
        /// </summary>
        public Dictionary<string, string> getVolumeSnapshots(string provenanceUuid)
        {
            NaElement request = new NaElement("snapshot-get-iter");
            // The request asks for up to 1000 records and only this one reply is used, so at most
            // that many snapshots count toward the summary.
            request.AddNewChild("max-records", "1000");
            request.AddChildElement(Query("snapshot-info", null, "volume-provenance-uuid", provenanceUuid));
            // A reply without attributes-list gives an empty list, and then every summary value is
            // 0.
            List<NaElement> snapshots = Invoke(request).GetChildByName("attributes-list")?.GetChildren() ?? new List<NaElement>();

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // access-time is taken as Unix seconds, so ages are now minus that time: with now 1000
            // and times 400 and 900, oldest is 600 and latest is 100.
            List<long> times = snapshots.Select(s => long.Parse(s.GetChildContent("access-time"))).ToList();
            int busy = snapshots.Count(s => s.GetChildContent("busy") == "true");
            // busy is a whole percent rounded down, so 1 busy snapshot out of 3 gives 33.
            return new Dictionary<string, string>
            {
                ["oldest"] = (times.Count > 0 ? now - times.Min() : 0).ToString(),
                ["latest"] = (times.Count > 0 ? now - times.Max() : 0).ToString(),
                // "total" is given in kilobytes.
                ["total_bytes"] = (snapshots.Sum(s => long.Parse(s.GetChildContent("total"))) * 1024).ToString(),
                ["count_snapshots"] = snapshots.Count.ToString(),
                ["busy"] = (snapshots.Count > 0 ? busy * 100 / snapshots.Count : 0).ToString()
            };
        }

        /// <summary>The raid, space and inode values of the aggregate and its performance counters.</summary>
        public Dictionary<string, string> getAggrCounter(string uuid)
        {
            Dictionary<string, string> values = Flatten(GetRecord("aggr-get-iter", Query("aggr-attributes", null, "aggregate-uuid", uuid), "aggregate", uuid));
            // Counter values are merged after the record's leaves and replace any leaf with the
            // same name.
            foreach (var counter in GetPerfCounters("aggregate", uuid, "user_read_blocks", "user_write_blocks", "user_reads", "user_writes", "read_data", "write_data", "latency", "total_transfers"))
            {
                values[counter.Key] = counter.Value;
            }
            return values;
        }

        /// <summary>The disk's performance counters: data and ops read and written, operation latency and transfers.</summary>
        public Dictionary<string, string> getDiskCounter(string uuid)
        {
            return GetPerfCounters("disk", uuid, "read_data", "write_data", "read_ops", "write_ops", "operation_latency", "total_transfers");
        }

        private Dictionary<string, string> GetPerfCounters(string objectName, string uuid, params string[] counters)
        {
            NaElement request = new NaElement("perf-object-get-instances");
            request.AddNewChild("objectname", objectName);
            NaElement uuids = new NaElement("instance-uuids");
            uuids.AddNewChild("instance-uuid", uuid);
            request.AddChildElement(uuids);
            NaElement names = new NaElement("counters");
            foreach (string counter in counters)
            {
                names.AddNewChild("counter", counter);
            }
            request.AddChildElement(names);

            // Only the first instance-data element is read; a missing instances or instance-data
            // element is reported as no object with that uuid.
            NaElement instance = Invoke(request).GetChildByName("instances")?.GetChildByName("instance-data")
                ?? throw new NaApiFailedException(string.Format("No {0} with uuid {1}", objectName, uuid), 0);
            // Each counter becomes a name-to-value entry; a counter name that occurs twice makes
            // ToDictionary throw.
            return instance.GetChildByName("counters").GetChildren().ToDictionary(c => c.GetChildContent("name"), c => c.GetChildContent("value"));
        }

        private NaElement GetRecord(string api, NaElement query, string kind, string uuid)
        {
            NaElement request = new NaElement(api);
            request.AddChildElement(query);
            // An absent or empty attributes-list raises the not-found error; otherwise the first
            // matching record is returned.
            return Invoke(request).GetChildByName("attributes-list")?.GetChildren().FirstOrDefault()
                ?? throw new NaApiFailedException(string.Format("No {0} with uuid {1}", kind, uuid), 0);
        }

        /// <summary>&lt;query&gt;&lt;record&gt;[&lt;group&gt;]&lt;field&gt;value...</summary>
        private static NaElement Query(string record, string group, string field, string value)
        {
            // Query("volume-attributes", "volume-id-attributes", "instance-uuid", u) builds query,
            // then volume-attributes, then volume-id-attributes, then instance-uuid holding u;
            // with a null group the field goes directly under the record element.
            NaElement top = new NaElement(record);
            NaElement parent = top;
            if (group != null)
            {
                parent = new NaElement(group);
                top.AddChildElement(parent);
            }
            parent.AddNewChild(field, value);
            NaElement query = new NaElement("query");
            query.AddChildElement(top);
            return query;
        }

        private NaElement Invoke(NaElement request)
        {
            // Only the API name is logged, not the request body.
            log.Debug(string.Format("ONTAPI call {0}", request.Name));
            return server.InvokeElem(request);
        }

        /// <summary>Every leaf of the reply by its name; the first of equal names is kept.</summary>
        private static Dictionary<string, string> Flatten(NaElement element, Dictionary<string, string> values = null)
        {
            // One dictionary is shared down a depth-first walk in document order, so "first" means
            // first in that order; elements that have children are only descended into and are
            // never stored themselves.
            values = values ?? new Dictionary<string, string>();
            foreach (NaElement child in element.GetChildren())
            {
                if (child.GetChildren().Count > 0)
                {
                    Flatten(child, values);
                }
                else if (!values.ContainsKey(child.Name))
                {
                    values[child.Name] = child.Content;
                }
            }
            return values;
        }
    }
}
