/*
 * Immutable data carriers for push notifications: a received response with payload, identifier and
 * category type; a device token tagged with its provider; user actions grouped into categories;
 * and event-argument types for responses, errors and raw data. Values come in through constructors
 * and are exposed by get-only properties, except the error type, which is a public field.
 */
using MideLor.debug;
using System;
using System.Collections.Generic;

namespace MideLor.push
{
	#region NOTIFICATION PROVIDERS
	public class NotificationResponse
	{
		public string Identifier { get; }
		public IDictionary<string, object> Data { get; }
		public NotificationCategoryType Type { get; }
		/// <summary>
		/// Identifier defaults to an empty string and type to Default; the data dictionary
		/// reference is kept as passed, so later changes the caller makes to it show up here.
		/// </summary>
		public NotificationResponse(IDictionary<string, object> data, string identifier = "", NotificationCategoryType type = NotificationCategoryType.Default)
		{
			this.Identifier = identifier;
			this.Data = data;
			this.Type = type;
		}
	}
	public class NotificationToken
	{
		public string Identifier { get; }
		public NotificationProvider Provider { get; }
		public NotificationToken(string identifier, NotificationProvider provider)
		{
			this.Identifier = identifier;
			this.Provider = provider;
		}
	}
	public class NotificationUserAction
	{
		public string Id { get; }
		public string Title { get; }
		public NotificationActionType Type { get; }
		public string Icon { get; }
		public NotificationUserAction(string id, string title, NotificationActionType type = NotificationActionType.Default, string icon = "")
		{
			this.Id = id;
			this.Title = title;
			this.Type = type;
			this.Icon = icon;
		}
	}
	public class NotificationUserCategory
	{
		public string Category { get; }
		public List<NotificationUserAction> Actions { get; }
		public NotificationCategoryType Type { get; }
		/// <summary>
		/// Actions holds the passed list itself, so the category's actions change if the caller
		/// mutates that list.
		/// </summary>
		public NotificationUserCategory(string category, List<NotificationUserAction> actions, NotificationCategoryType type = NotificationCategoryType.Default)
		{
			this.Category = category;
			this.Actions = actions;
			this.Type = type;
		}
	}

	#region EVENTS ARGS CLASSES
	public class SwitchPushNotificationResponseEventArgs : EventArgs
	{
		public string Identifier { get; }
		public IDictionary<string, object> Data { get; }
		public NotificationCategoryType Type { get; }
		/// <summary>
		/// Same shape and defaults as NotificationResponse, but derived from EventArgs so it can
		/// travel through event handlers.
		/// </summary>
		public SwitchPushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "", NotificationCategoryType type = NotificationCategoryType.Default)
		{
			this.Identifier = identifier;
			this.Data = data;
			this.Type = type;
		}
	}
	public class SwitchPushNotificationErrorEventArgs : EventArgs
	{
		public string Message { get; }
		public SwitchPushNotificationErrorType Type;
		public SwitchPushNotificationErrorEventArgs(SwitchPushNotificationErrorType type, string message)
		{
			this.Type = type;
			this.Message = message;
		}
	}
	public class SwitchPushNotificationDataEventArgs : EventArgs
	{
		public IDictionary<string, object> Data { get; }
		public SwitchPushNotificationDataEventArgs(IDictionary<string, object> data)
		{
			this.Data = data;
		}
	}
	#endregion
	#endregion
}
