/*
 * Defines the abstract contract for authentication helpers. Each subclass reports an employer
 * name, an auth type and the URL to authenticate at, and pulls tokens out of strings it is given.
 * Callers get an instance from the static factory instead of a constructor.
 */
using System;
using System.Net;
using Autofac;
using Landedor.ApiClient;
using Landedor.ApiClient.Model;
using TellaLor.Core;

/**
 * This class helps mediate auth. iOs and Android both subclass it, and it cannot be
 * instantiated directly.
 */
namespace TellaLor.Core
{
    public abstract class AuthHelper
    {
        public static readonly string AuthenticationChangedNotification = "AuthenticationChangedNotification";

        public enum AuthType
        {
            OAuth,
            SAML,
            Cookie
        };

        protected AuthHelper()
        {
        }

        /// <summary>
        /// The employer argument never selects the helper type: every call returns a new
        /// CookieAuthHelper.
        /// </summary>
        public static AuthHelper GetAuthHelperForEmployer(string employer)
        {
            return new CookieAuthHelper(employer);
        }

        public abstract string EmployerName { get; set; }

        public abstract AuthType Type { get; }

        public abstract string UrlForAuth { get; }

        public abstract string ParseAuthToken(string urlString);
        public abstract string ParseCSLoginToken(string token);
    }
}
