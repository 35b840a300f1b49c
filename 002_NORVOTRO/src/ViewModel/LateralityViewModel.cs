/*
 * Lets the user choose a body side with four commands, each of which overwrites Laterality with a
 * fixed string. Save hands the trimmed Laterality to CloseCallback, and Close hands it null.
 * Nothing is reported until one of these two runs.
 */
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using System.Windows.Input;

namespace NORVOTRO.ViewModel
{
    public class LateralityViewModel: BaseViewModel,ICloseCommandProvider
    {
        public bool IsClosing { get; private set; }

        public ICommand CloseCommand => GetCommand("CloseCommand",
           _ =>
           {
               IsClosing = true;

               CloseCallback?.Invoke(null);
           },
           _ => true);

        public System.Action<string> CloseCallback { get; set; }

        public string Laterality { get; set; }

        public ICommand SaveCommand => GetCommand("SaveCommand",
         _ =>
         {
             CloseCallback?.Invoke(Laterality.Trim());
         },
         _ => Laterality.Length>0);

         public  LateralityViewModel()
        {
            // Starting with an empty string keeps Save disabled until a side command runs.
            Laterality = "";
        }

        public ICommand LateralityLeftCommand => GetCommand("LateralityLeftCommand",
              (cp) =>
              {

                  // Pressing another side command simply replaces the stored string. Only the last
                  // choice is reported.
                  Laterality = "272741003|7771000";    //left

              },
              (cp) => true);


        public ICommand LateralityRightCommand => GetCommand("LateralityRightCommand",
            (cp) =>
            {

                Laterality = "272741003|24028007";   // Right

            },
            (cp) => true);


         public ICommand LateralityBilateralCommand => GetCommand("LateralityBilateralCommand",
          (cp) =>
          {

              Laterality = "272741003|51440002";   // Bilateral

          },
          (cp) => true);

        public ICommand LateralityUnspecifiedCommand => GetCommand("LateralityUnspecifiedCommand",
          (cp) =>
          {

              Laterality = " ";   // Unspecified

          },
          (cp) => true);
    }
}
