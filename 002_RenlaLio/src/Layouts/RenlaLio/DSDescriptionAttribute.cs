using System;
using System.Text;
using System.ComponentModel;

namespace RenlaLio.Layouts.RenlaLio {
	[AttributeUsage(AttributeTargets.All)]
	public class DSDescriptionAttribute : DescriptionAttribute{
		bool replaced = false;
		public DSDescriptionAttribute(string description) : base(description) {
		}

		public override string Description {
			get {
				// Resolves the resource key through ResourceUtility only on first read and caches the text in
				// DescriptionValue.
				if(!replaced) {
					replaced = true;
					DescriptionValue = ResourceUtility.GetResourceString(base.Description);
				}
				return base.Description;
			}
		}
	}
}
