/*
 * Decides whether a run event can be used with the tests currently checked, and builds the message
 * that explains the rule. The rule comes from a list of supported test ids or, when that list is
 * empty, a list of unsupported ones. When both lists hold ids, the unsupported list is ignored in
 * both IsAvailable and the message.
 */
using System;
using RalroTra;
using System.Collections.Generic;

namespace TestStepLib.RunUntil
{
	public class RunEventAvailabilityTestSelection : RunEventAvailability
	{
		// PROPERTIES
		///////////////////////////////////////////////////////////////////////////////////////////////
		public List<int> SupportedTests
		{
			// Returns a copy, so callers that edit the returned list leave the stored ids
			// unchanged; the setter keeps the given list itself.
			get
			{
				List<int> testIds = new List<int>();
				testIds.AddRange(mSupportedTests);
				return testIds;
			}
			set { mSupportedTests = value; }
		}

		public List<int> UnsupportedTests
		{
			get
			{
				List<int> testIds = new List<int>();
				testIds.AddRange(mUnsupportedTests);
				return testIds;
			}
			set { mUnsupportedTests = value; }
		}

		//  METHODS
		///////////////////////////////////////////////////////////////////////////////////////////////
		public override bool IsAvailable()
		{
			if (SelectedTestIdProvider == null)
				return false;

			List<int> selectedTests = SelectedTestIdProvider.GetCheckedTestList();

			if (SupportedTests.Count > 0)
			{
				if (selectedTests.Count > 0)
				{
					// As the message states, at least one test must be checked and every checked
					// test must be supported; e.g. checked {3,5} with supported {3,5,7} leaves
					// nothing and gives true, while {3,8} leaves {8} and gives false.
					List<int> testsRemaining = Utils.SubtractList(selectedTests, SupportedTests);
					if (testsRemaining.Count == 0)
						return true;
				}
			}
			else if (UnsupportedTests.Count > 0)
			{
				// With no tests checked, nothing unsupported can be checked, so this branch
				// reports available; with neither list set, the method falls through to false.
				List<int> unsupportedRemaining = Utils.IntersectList(selectedTests, UnsupportedTests);
				if (unsupportedRemaining.Count == 0)
					return true;
			}

			return false;
		}

		public override string MakeAvailabilityRequirementsMessage()
		{
			string message = string.Empty;
			if (SupportedTests.Count > 0)
			{
				message = mMakeRunUntilConditionAvailabilityMessage(
					"This event can only be used with the following tests\n" +
					"(ensure at least one of these tests and no others are selected):",
					SupportedTests);
			}
			else if (UnsupportedTests.Count > 0)
			{
				message = mMakeRunUntilConditionAvailabilityMessage(
					"This event can not be used with any of the following tests\n" +
					"(ensure none of these tests are selected):",
					UnsupportedTests);
			}
			return message;
		}

		private string mMakeRunUntilConditionAvailabilityMessage(string restrictions,
			IEnumerable<int> testIds)
		{
			string message = restrictions + "\n";
			foreach (int testId in testIds)
			{
				string name = TestNameProvider.TestIdToName(testId);
				message += "- " + name + "\n";
			}
			// Drops the newline after the last test name.
			return message.TrimEnd('\n');
		}

		// FIELDS
		///////////////////////////////////////////////////////////////////////////////////////////////
		private List<int> mSupportedTests = new List<int>();
		private List<int> mUnsupportedTests = new List<int>();
	}
}
