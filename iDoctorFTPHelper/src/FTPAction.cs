/*
 * Numbers the two transfer directions: 0 downloads a file, 1 uploads one.
 */
namespace iDoctorFTPHelper
{
  enum FTPAction
  {
    DownloadFile = 0,
    UploadFile = 1
  }
}
