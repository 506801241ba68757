#!/bin/bash
# Builds everything and runs the tests under Mono inside Xvfb; installs what is missing first.
cd "$(dirname "$0")/.."
if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v pdftoppm >/dev/null || ! [ -e /usr/lib/mono/4.5/System.Windows.Forms.dll ] || ! [ -e /usr/share/fonts/truetype/dejavu/DejaVuSans.ttf ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libmono-system-windows-forms4.0-cil xvfb xauth poppler-utils fonts-dejavu-core || exit 1
fi
dotnet build calraTia.sln -c Release || exit 1
export MONO_IOMAP=all TEMP="$(mktemp -d)"
RESULT="$TEMP/xunit.xml"
# The runner's folder is Application.StartupPath, beside which PdfViewerControl runs poppler\pdftoppm.exe
RUNNER="$TEMP/runner"
cp -r "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472" "$RUNNER"
mkdir -p "$RUNNER/poppler" && ln -s /usr/bin/pdftoppm "$RUNNER/poppler/pdftoppm.exe"
timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$RUNNER/xunit.console.exe" \
    tests/calraTia.Tests/bin/Release/net48/calraTia.Tests.dll -noshadow -parallel none -xml "$RESULT" -verbose "$@"
code=$?
if [ -f "$RESULT" ]; then
    python3 - "$RESULT" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print(f"{int(a.get('passed'))} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed")
PY
fi
exit $code
