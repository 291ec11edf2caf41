/*
 * Runs a birthday gate at startup: if a birthday is already stored it hides its canvas and leaves
 * startup mode at once, otherwise it fills the year, month and day menus and holds back the
 * selector's touch handling. ConfirmDate accepts only a real date that is not later than now,
 * stores it, leaves startup mode, and then a coroutine restores touch handling and hides the gate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class EnterDate : MonoBehaviour {

    public int yearCount;

    public DropDownMenu yearMenu;
    public DropDownMenu monthMenu;
    public DropDownMenu dayMenu;

    public GameObject invalidDateText;

    public GameObject canvas;

    public GameObject controlGO;

    public SelectorController selectorController;

    public TouchControl touchControl;

    // Use this for initialization
    public virtual void Start () {

        if (SettingsPane.BirthdayHasBeenSet())
        {
            canvas.SetActive(false);
            StateControl.ExitStartupMode();
            return;
        }

        controlGO = GameObject.Find("Control");

        touchControl = controlGO.GetComponent<TouchControl>() as TouchControl;
        selectorController = controlGO.GetComponent<SelectorController>() as SelectorController;

   
        // Removed so the selector gets no touches while the gate is up; Leave adds it back at the
        // front of the order.
        touchControl.Remove(selectorController);

        Mixpanel.LogAgeGatePresented();

        String[] yearMenuItems = new String[yearCount];
        int currentYear = DateTime.Now.Year;

        // Years run newest first: with yearCount 3 the items are the current year and the two
        // years before it.
        for(int i = 0; i < yearCount; ++i)
        {
            int year = currentYear - i;
            yearMenuItems[i] = year.ToString();
        }
        yearMenu.Init(yearMenuItems);


        // Month names come from the current language's culture. .NET returns 13 entries, the last
        // one empty, so picking it gives month 13, which ConfirmDate rejects.
        monthMenu.Init(LORRARIALocalizationManager.Instance.CurrentLanguage.SpecificCulture.DateTimeFormat.MonthNames);

        String[] dayMenuItems = new string[31];
        for (int i = 0; i < 31; ++i)
            dayMenuItems[i] = (i + 1).ToString();
        dayMenu.Init(dayMenuItems);

        invalidDateText.SetActive(false);

    }

    IEnumerator Leave()
    {
        yield return new WaitForSeconds(0.1f);
        // Touch handling for the selector resumes 0.1 s after confirmation, and then the gate
        // hides.
        touchControl.AddFirst(selectorController);
        canvas.SetActive(false);
    }


    public virtual void ConfirmDate()
    {

        Mixpanel.LogAgeGateConfirmed();
        int day = dayMenu.GetSelectedIndex() + 1;
        int month = monthMenu.GetSelectedIndex() + 1;
        // A menu with nothing chosen gives index -1, which makes day or month 0 and year 0; the
        // check below rejects all of these.
        int year = (yearMenu.GetSelectedIndex() < 0) ? 0 : int.Parse(yearMenu.GetSelected());

        // DaysInMonth rules out dates such as 31 April, or 29 February outside a leap year.
        if(day > 0 && month > 0 && month <= 12 && year > 0 && day <= DateTime.DaysInMonth(year, month))
        {
            if (DateTime.Now.CompareTo(new DateTime(year, month, day)) >= 0)
            {
                SettingsPane.SetBirthday(day, month, year);
                StateControl.ExitStartupMode();

                //Remove age gate after all birthday based flags have been set
                StartCoroutine(Leave());
                return;

            }
        }

        invalidDateText.SetActive(true);
    }



}
