/* Stand-in for AlritecRenderUpdateApp.dll, the updater: always reports that there is no new version. */
int DetectVersion(char *msg)
{
	return 1;
}
