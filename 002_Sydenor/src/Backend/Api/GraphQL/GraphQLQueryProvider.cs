/*
 * Loads GraphQL query texts once from Unity text assets and keys them by the GraphQLOperationName
 * member whose name matches each asset name. Init has to run before GetQuery; until then every
 * lookup throws. Assets whose names match no enum member are logged and skipped.
 */
using System;
using System.Collections.Generic;
using NLog;
using PeldaRia.Logging;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Sydenor.Backend.Api.GraphQL
{
    public class GraphQLQueryProvider : IGraphQLQueryProvider
    {
        #region Constants

        /// <summary>
        /// Path relative to a Resources folder, as Resources.LoadAll expects.
        /// </summary>
        private const string ResourcesQueriesLocationDefault = "GraphQL/Queries/";

        #endregion

        #region Private fields

        private static readonly ILogger Log = SydenorLogger.GetLogger();

        private readonly string resourcesQueriesLocation;

        private readonly Dictionary<GraphQLOperationName, string> queries;

        /// <summary>
        /// Set even when no asset loads, so a second Init only logs a warning and cannot reload
        /// queries.
        /// </summary>
        private bool initialized;

        #endregion

        #region Constructors

        public GraphQLQueryProvider(string queriesLocation = null)
        {
            resourcesQueriesLocation = queriesLocation ?? ResourcesQueriesLocationDefault;
            queries = new Dictionary<GraphQLOperationName, string>();
        }

        #endregion

        #region Public methods

        public void Init()
        {
            if (initialized)
            {
                Log.Warn("GraphQL query provider has been already initialized!");
                return;
            }

            Log.Info("The process of GraphQL queries loading has been started.");

            queries.Clear();
            var assets = Resources.LoadAll<TextAsset>(resourcesQueriesLocation);
            foreach (var query in assets)
            {
                if (query == null)
                {
                    Log.Error("The query file was not loaded correctly!");
                    continue;
                }

                // Enum.TryParse is case-sensitive here, so the asset name must match the member
                // name exactly.
                if (Enum.TryParse(query.name, out GraphQLOperationName operationNameKey))
                {
                    // With two assets of the same name, the first one loaded is kept and the later
                    // one is dropped without a log entry.
                    queries.TryAdd(operationNameKey, query.text);
                }
                else
                {
                    Log.Error(
                        "The query cannot be added to the provider! Requested enum name {QueryAssetName} does not exists. Don't you forget create new {Operation} enum item?",
                        query.name,
                        nameof(GraphQLOperationName));
                }
            }

            initialized = true;

            Log.Info("The process of GraphQL queries loading has been finished.");
        }

        public string GetQuery(GraphQLOperationName key)
        {
            if (!queries.TryGetValue(key, out var query))
            {
                // Thrown both before Init has run and when no asset exists for the key.
                throw new KeyNotFoundException("The requested query does not exists!");
            }

            return query;
        }

        #endregion
    }
}
