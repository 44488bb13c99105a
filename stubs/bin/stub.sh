# Shared by the stand-ins in this folder (sourced, not run): appends the program's name and its arguments
# (those with blanks in double quotes) as one line to the file named by $ZENNELIA_STUB_LOG; the stand-in then exits.
line=${0##*/}
for a; do case $a in *[[:space:]]* | '') line="$line \"$a\"" ;; *) line="$line $a" ;; esac; done
[ -z "$ZENNELIA_STUB_LOG" ] || printf '%s\n' "$line" >> "$ZENNELIA_STUB_LOG"
