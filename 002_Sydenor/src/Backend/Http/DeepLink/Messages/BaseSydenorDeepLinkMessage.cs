/*
 * Base for com.sydenor deep link messages. The constructor fixes the expected scheme and the host
 * each subclass passes in, and rejects any URI that differs. The protected helpers let subclass
 * constructors read query parameters from a hand-written parser. That parser splits the query on
 * '=' and '&', URL-decodes keys and values as UTF-8, and records the uuid parameter in UuId as a
 * side effect. TryGetParameter and TryGetParameterAsInt report an absent parameter, a blank value
 * or an unparsable number with false, while GetInt turns the same failures into an
 * ArgumentException. Every helper call parses the query again; nothing is cached.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.Networking;

namespace Sydenor.Backend.Http.DeepLink.Messages
{
   public abstract class BaseSydenorDeepLinkMessage : IDeepLinkMessage
   {
      public string UriHost { get; }
      public string UriScheme { get; }
      public string UuId { get; private set; }

      public Uri OriginalUri { get; }

      public const string SydenorUriScheme = "com.sydenor";

      /// <summary>
      /// Outcome of a typed parse attempt. The default value has ValueCreated false, so new
      /// ValueCreatorResult&lt;T&gt;() signals failure and only the one-argument constructor marks
      /// success.
      /// </summary>
      private struct ValueCreatorResult<T>
         where T : struct
      {
         public bool ValueCreated { get; }
         public T Value { get; }

         public ValueCreatorResult(T value)
         {
            Value = value;
            ValueCreated = true;
         }
      }

      private const string UuIdQueryParamName = "uuid";

      /// <summary>
      /// A null uri throws ArgumentNullException before either check. Both checks are exact string
      /// comparisons: a scheme other than com.sydenor, or a host other than requiredHost, throws
      /// ArgumentException.
      /// </summary>
      protected BaseSydenorDeepLinkMessage(string requiredHost, Uri uri)
      {
         UriHost = requiredHost;
         UriScheme = SydenorUriScheme;
         OriginalUri = uri ?? throw new ArgumentNullException(nameof(uri));

         if (UriScheme != OriginalUri.Scheme)
         {
            throw new ArgumentException("Wrong Uri scheme");
         }

         if (UriHost != OriginalUri.Host)
         {
            throw new ArgumentException("Wrong Uri Host");
         }
      }

      /// <summary>
      ///    Tries to get a non-empty parameter value by its name.
      /// </summary>
      protected static bool TryGetParameter(
         Dictionary<string, string>? parameters,
         string name,
         out string result)
      {
         // A null dictionary (no query), an absent key, and a null, empty or whitespace value all
         // give false with a null result. For example, "challenge-id=" and a bare "challenge-id"
         // without '=' both count as missing.
         if (parameters == null)
         {
            result = null;
            return false;
         }

         if (!parameters.TryGetValue(name, out string res))
         {
            result = null;
            return false;
         }

         if (string.IsNullOrWhiteSpace(res))
         {
            result = null;
            return false;
         }

         result = res;
         return true;
      }

      protected static bool TryGetParameterAsInt(
         Dictionary<string, string>? parameters,
         string name,
         out int result)
      {
         // The value must pass int.TryParse: "17" gives 17, while "abc", "1.5" or a number beyond
         // int range gives false with result 0.
         return TryGetParameter(parameters, name,
            s =>
            {
               if (int.TryParse(s, out int value))
               {
                  return new ValueCreatorResult<int>(value);
               }

               return new ValueCreatorResult<int>();
            }, out result);
      }

      /// <summary>
      /// The string lookup runs first, and only a non-blank value reaches creator. The creator's
      /// ValueCreated flag becomes the return value, and value is default when the lookup fails.
      /// </summary>
      private static bool TryGetParameter<T>(
         Dictionary<string, string>? parameters,
         string name,
         Func<string, ValueCreatorResult<T>> creator,
         out T value)
         where T : struct
      {
         if (TryGetParameter(parameters, name, out string parameterValue))
         {
            var creationValue = creator(parameterValue);
            value = creationValue.Value;
            return creationValue.ValueCreated;
         }

         value = default;
         return false;
      }

      protected Dictionary<string, string>? ParseParametersFromUri(Uri uri)
      {
         // Only the text after the first '?' of PathAndQuery is parsed. A URI without '?' yields
         // null, which the TryGetParameter helpers treat as every parameter missing.
         string pathAndQuery = uri.PathAndQuery;
         int questionMarkPosition = pathAndQuery.IndexOf('?');
         if (questionMarkPosition == -1)
         {
            return null;
         }

         string parametersString = pathAndQuery.Substring(questionMarkPosition + 1);
         return ParseParametersString(parametersString);
      }

      /// <summary>
      ///    Parses the query parameters into a dictionary and stores the uuid parameter in <see cref="UuId" />.
      /// </summary>
      private Dictionary<string, string>? ParseParametersString(string parametersString)
      {
         if (parametersString == null)
         {
            return null;
         }

         // An empty query or a lone '?' yields null, just like a URI with no query.
         if (parametersString.Length == 0 || (parametersString.Length == 1 && parametersString[0] == '?'))
         {
            return null;
         }

         Encoding urlEncoder = Encoding.UTF8;
         Dictionary<string, string> retVal = new Dictionary<string, string>();
         int length = parametersString.Length;

         // One more leading '?' is skipped, so a path ending in "??a=1" parses like "a=1".
         int startingPos = (parametersString[0] == '?') ? 1 : 0;
         while (startingPos < length)
         {
            int equalSignPos = -1;
            int andPos = -1;
            // The scan finds the first '=' and then the first '&' after it; equalSignPos points
            // one past the '='. For "a=1&b=2", the first pass finds '=' at 1 (equalSignPos 2) and
            // '&' at 3, giving key "a" and value "1", and the next pass starts at 4.
            for (int i = startingPos; i < length; i++)
            {
               if (equalSignPos == -1)
               {
                  if (parametersString[i] == '=')
                  {
                     equalSignPos = i + 1;
                  }
               }
               else
               {
                  if (parametersString[i] == '&')
                  {
                     andPos = i;
                     break;
                  }
               }
            }

            string? key;
            string? value = null;
            // A segment with no '=' takes the whole rest of the string as its key, with a null
            // value, and ends the loop by moving startingPos past length.
            if (equalSignPos == -1)
            {
               key = UnityWebRequest.UnEscapeURL(parametersString.Substring(startingPos, length - startingPos),
                  urlEncoder);
               startingPos = length + 1;
            }
            else
            {
               key = UnityWebRequest.UnEscapeURL(parametersString.Substring(startingPos, equalSignPos - startingPos - 1), urlEncoder);
               if (andPos == -1)
               {
                  value = UnityWebRequest.UnEscapeURL(parametersString.Substring(equalSignPos, length - equalSignPos),
                     urlEncoder);
                  startingPos = length + 1;
               }
               else
               {
                  value = UnityWebRequest.UnEscapeURL(parametersString.Substring(equalSignPos, andPos - equalSignPos),
                     urlEncoder);
                  startingPos = andPos + 1;
               }
            }

            // Blank keys are dropped. Dictionary.Add throws ArgumentException on a repeated key,
            // so "a=1&a=2" fails the whole parse.
            if (!string.IsNullOrWhiteSpace(key))
            {
               retVal.Add(key, value);
            }
         }

         // UuId is set only here. It stays null for messages whose constructors never parse the
         // query.
         if (retVal.TryGetValue(UuIdQueryParamName, out string? uuId))
         {
            UuId = uuId;
         }

         return retVal;
      }

      /// <summary>
      /// Reparses OriginalUri on every call. Throws ArgumentException naming paramName when the
      /// parameter is absent, blank or not an int.
      /// </summary>
      protected int GetInt(string paramName)
      {
         if (!TryGetParameterAsInt(ParseParametersFromUri(OriginalUri), paramName, out int intId))
         {
            throw new ArgumentException(
               $"Cannot process deeplink: '{OriginalUri.Host}'. Missing parameter: '{paramName}' in the url: {OriginalUri.OriginalString}");
         }

         return intId;
      }
   }
}
