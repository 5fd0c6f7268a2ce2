using System;

namespace BrilaNor.Core.Api.GraphQL
{
    public partial class GraphQLApi
    {
        /// <summary>
        /// The query was answered with GraphQL "errors"; ErrorsAsString holds them for the log.
        /// </summary>
        public class GraphQLException : Exception
        {
            public GraphQLException(string errorsAsString) : base("GraphQL errors: " + errorsAsString)
            {
                ErrorsAsString = errorsAsString;
            }

            public string ErrorsAsString { get; }
        }
    }
}
